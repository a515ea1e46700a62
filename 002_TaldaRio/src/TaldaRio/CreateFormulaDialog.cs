/*
 * Wraps a native formula-editor library: an instance gets a native handle when it is built, takes
 * fields through AddField, then shows the dialog once and returns the formula the user built.
 * ShowDialog releases the handle and sets it to zero, so any later AddField or ShowDialog call on
 * that instance throws. The static function-info calls and TELBELOR_CFD_TestFormulaLastErrorPos
 * need no instance, and each returned native string is read as a null-terminated UTF-16 string.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace TaldaRio
{
	public class CreateFormulaDialog
	{
		internal const string m_strDllName = "TelbelorLibW_VC11.Dll";

		/// <summary>
		/// Values for nWhichInfo in TELBELOR_CFD_GetFunctionInfo, selecting which text of a
		/// function is returned.
		/// </summary>
		public const int TELBELOR_CFD_FunctionInfoCategory		= 0 ;
		public const int TELBELOR_CFD_FunctionInfoDisplayText	= 1 ;
		public const int TELBELOR_CFD_FunctionInfoEditText			= 2 ;
		public const int TELBELOR_CFD_FunctionInfoDescription	= 3 ;
		public const int TELBELOR_CFD_FunctionInfoName					= 4 ;

		/// <summary>
		/// Set by the constructor and reset to IntPtr.Zero by ShowDialog; zero marks an instance
		/// that can no longer be used.
		/// </summary>
		private IntPtr m_handle;

		[DllImport(m_strDllName, CharSet = CharSet.Unicode)]
		internal static extern IntPtr TELBELOR_CFD_Init() ;

		[DllImport(m_strDllName, CharSet = CharSet.Unicode)]
		internal static extern void TELBELOR_CFD_Term(IntPtr pCFD) ;

		[DllImport(m_strDllName, CharSet = CharSet.Unicode)]
		internal static extern void TELBELOR_CFD_AddField(IntPtr pCFD, [MarshalAs(UnmanagedType.LPWStr)] string pFieldName, [MarshalAs(UnmanagedType.LPWStr)] string pFormula, 
			[MarshalAs(UnmanagedType.LPWStr)] string pCategory, [MarshalAs(UnmanagedType.LPWStr)] string pVintage, [MarshalAs(UnmanagedType.LPWStr)] string pSubCategory, 
			[MarshalAs(UnmanagedType.LPWStr)] string pDescription, int bIsString) ;

		[DllImport(m_strDllName, CharSet = CharSet.Unicode)]
		internal static extern IntPtr TELBELOR_CFD_ShowDialogExport(IntPtr pCFD, int pFieldName) ;

		[DllImport(m_strDllName, CharSet = CharSet.Unicode)]
		public static extern int TELBELOR_CFD_GetNumFunctions() ;

		[DllImport(m_strDllName, EntryPoint = "TELBELOR_CFD_GetFunctionInfo", CharSet = CharSet.Unicode)]
		private static extern IntPtr TELBELOR_CFD_GetFunctionInfo_Raw(int nWhichFunction, int nWhichInfo) ;

		[DllImport(m_strDllName, EntryPoint = "TELBELOR_CFD_TestFormula", CharSet = CharSet.Unicode)]
		private static extern IntPtr TELBELOR_CFD_TestFormula_Raw(IntPtr pCFD, [MarshalAs(UnmanagedType.LPWStr)] string pFormula) ;

		[DllImport(m_strDllName, CharSet = CharSet.Unicode)]
		public static extern int TELBELOR_CFD_TestFormulaLastErrorPos(IntPtr pCFD) ;

		public static string TELBELOR_CFD_GetFunctionInfo(int nWhichFunction, int nWhichInfo)
			{
			// The pointer is read straight into a managed string, and Marshal.PtrToStringUni gives
			// null for a zero pointer.
			IntPtr ptr = TELBELOR_CFD_GetFunctionInfo_Raw(nWhichFunction, nWhichInfo) ;
			return Marshal.PtrToStringUni(ptr);
			} // TELBELOR_CFD_GetFunctionInfo

		public static string TELBELOR_CFD_GetFunctionInfo(int nWhichFunction, int nWhichInfo, bool bUseMetricUnits)
			{
			//  This makes sure that the various Length/Area/etc. DLL entry points are initialized
			//    before calling the function. Otherwise, the value for nTheseFormats may be set to 0!
			TELBELOR_CFD_GetFunctionInfo_Raw(nWhichFunction, nWhichInfo);
			// The first raw call's result is thrown away; only this second read is returned.
			string val = TELBELOR_CFD_GetFunctionInfo(nWhichFunction, nWhichInfo);
			if (bUseMetricUnits)
				{
				// Only quoted unit names are changed, so "Mi" becomes "Km" but an unquoted Mi is
				// left as it is.
				val = val.Replace("\"Mi\"", "\"Km\"");
				val = val.Replace("\"SqMi\"", "\"SqKm\"");
				}
			return val;
			}

		internal static string TELBELOR_CFD_TestFormula(IntPtr pCFD, string pFormula)
			{
			IntPtr ptr = TELBELOR_CFD_TestFormula_Raw(pCFD, pFormula) ;
			return Marshal.PtrToStringUni(ptr);
			} // TELBELOR_CFD_TestFormula

		public CreateFormulaDialog() 
			{
			m_handle = TELBELOR_CFD_Init() ;
			} // CreateFormulaDialog ctor

		public void AddField(string pFieldName, string pFormula, string pCategory, string pVintage, string pSubCategory, string pDescription, bool bIsString)
			{
			// Zero here means ShowDialog has already ended this instance, so no more fields can be
			// added.
			if (m_handle == IntPtr.Zero)
				throw new System.Exception("CreateFormulaDialog.ShowDialog can only be called once per instance.") ;
			// The native side takes an int flag, so true is passed as 1 and false as 0.
			TELBELOR_CFD_AddField(m_handle, pFieldName, pFormula, pCategory, pVintage, pSubCategory, pDescription, bIsString ? 1 : 0) ;
			} // AddField

		public string ShowDialog()
			{
			if (m_handle == IntPtr.Zero)
				throw new System.Exception("CreateFormulaDialog.ShowDialog can only be called once per instance.") ;
			IntPtr ptr = TELBELOR_CFD_ShowDialogExport(m_handle, 0) ;
			string strResultEquation = Marshal.PtrToStringUni(ptr);
			// The result is copied into a managed string before the handle is released.
			TELBELOR_CFD_Term(m_handle) ;
			m_handle = IntPtr.Zero ;

			return strResultEquation;
			} // ShowDialog

	}
}
