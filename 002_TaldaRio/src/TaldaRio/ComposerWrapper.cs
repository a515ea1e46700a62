/*
 * Wraps a native document-composing library through P/Invoke. Static extern entry points are
 * paired with static helpers that turn native string pointers into managed strings and manage the
 * unmanaged buffers for encoding and decoding. An instance holds one document handle in
 * m_document: Open or OpenFromMemory must come before any other instance call, and Close releases
 * the handle. Every instance operation first requires a non-zero handle, then calls the library,
 * then reads the library's last-error text and throws ComposerError if it is non-empty, so native
 * failures surface as exceptions right after the failing call. Further static helpers walk the
 * library's format table by index to build '|'-separated browse filter strings and to map a file
 * extension to a format name.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
#endregion

namespace TaldaRio
{
    public class ComposerWrapper
    {
        /// <summary>
        /// Every import below binds to this file name, so the library is located and loaded on the
        /// first call to any of them; if it cannot be found, that call throws DllNotFoundException.
        /// </summary>
        public const string ComposerDLLName = "TELBELORComposer2_VC11.dll";

        /// <summary>
        /// Info-type keys passed as infoType to ComposerGetInfo and ComposerGetNumInfo; each format
        /// index has one value per key.
        /// </summary>
        public const string Composer_FORMAT_NAME = "format_name";
        public const string Composer_FORMAT_DESCRIPTION = "format_description";
        public const string Composer_FORMAT_FILE_SELECTION = "format_file_select";
        public const string Composer_FORMAT_SHORT_DESCRIPTION = "format_short_description";

        public const string Composer_VERSION = "version";
        public const string Composer_APP = "app";
        public const string Composer_EXTEND = "extend";
        public const string Composer_DATATABLE = "datatable";
        public const string Composer_CHARTVIEW = "chartview";
        public const string Composer_DATAVIEW = "dataview";
        
        #region DLL Imports

        /// <summary>
        /// Returns a pointer to UTF-16 text, or zero; the managed ComposerGetLastError below turns
        /// it into a string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetLastError")]
        public static extern System.IntPtr ComposerGetLastError_Raw(IntPtr document);

        /// <summary>
        /// CharSet.Unicode marshals all three strings as UTF-16.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerOpen",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern System.IntPtr ComposerOpen(string filename, string searchPath, string appUrl);

        /// <summary>
        /// CharSet.Ansi marshals searchPath and appUrl as ANSI, while data is passed as the raw
        /// bytes the caller already encoded.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerOpenDocumentFromMemory",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern System.IntPtr ComposerOpenDocumentFromMemory_Raw(byte[] data, string searchPath, string appUrl);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerOpenDocumentFromMemory3",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern System.IntPtr ComposerOpenDocumentFromMemory3_Raw(System.IntPtr enginePtr, byte[] data, int strLen, string searchPath, string appUrl);

        /// <summary>
        /// MarshalAs I1 sends the bool as a single byte instead of the default four-byte Win32
        /// BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerOpenDocFromMemSetSafe",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern System.IntPtr ComposerOpenDocFromMemSetSafe_Raw(System.IntPtr enginePtr, byte[] data, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]bool allowJavaScript);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerClose",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerClose(IntPtr document);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerSetAppUrl",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerSetAppUrl(IntPtr document, string url);

        /// <summary>
        /// The short name comes back through outShortNamespace as a UTF-16 pointer; the public
        /// overload of the same name copies it into a string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetShortNamespaceName",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerGetShortNamespaceName_Raw(IntPtr document, string inLongNamespace, ref IntPtr outShortNamespace);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetFirst",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern System.IntPtr ComposerGetFirst(IntPtr item, string type);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetNext",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern System.IntPtr ComposerGetNext(IntPtr item, string type);



        /// <summary>
        /// Kept private; the public overload with an out string reads the returned pointer so
        /// callers never handle it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetProperty",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern System.IntPtr ComposerGetProperty_Raw(IntPtr item, string propName, ref System.IntPtr propValue);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerSetProperty",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr ComposerSetProperty(IntPtr item, string propName, string propValue);



        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerExpand",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerExpand(IntPtr item, string expandClass);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerNumberOfAppTagsFrom",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerNumberOfAppTagsFrom(IntPtr document, string url);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerClearExpansions",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void ComposerClearExpansions(IntPtr document);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerRenderDocument",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerRenderDocument(IntPtr document, string outputFilename, string formatName, string tempDir, int tempFileLifeTimeInSeconds, string serverPath);

        /// <summary>
        /// Returns the rendered output through a buffer pointer and length passed by reference,
        /// instead of writing a file as ComposerRenderDocument does.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerRenderDocumentToMem",
             CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerRenderDocumentToMem(IntPtr document, ref IntPtr outBuf, ref int outLen, string formatName, string tempDir, int tempFileLifeTimeInSeconds, string serverPath);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerRemoveChild",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerRemoveChild(IntPtr parent, IntPtr child);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerAddChild",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void ComposerAddChild(IntPtr parent, IntPtr child, int index);

        /// <summary>
        /// Releases buffers allocated by the library; the encode and decode wrappers call it on
        /// their output pointers once the data has been copied out.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "FreeRenderedMemory",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void FreeRenderedMemory_Raw(System.IntPtr outBufPtr);

        /// <summary>
        /// Takes an unmanaged input pointer and its length; the returned int is the encoded length.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "EncodeFileForXMLOutput",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int EncodeFileForXMLOutput_Raw(System.IntPtr inDataBuff, int origDataLen, ref System.IntPtr outBufPtr);

        /// <summary>
        /// The caller must supply both the encoded length and the original binary length; the
        /// decoded bytes come back through outDataPtr.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "DecodeFileFromXMLInput",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void DecodeFileFromXMLInput_Raw(System.IntPtr inEndodedBuff, int encodedLen, int origDataLen, ref System.IntPtr outDataPtr);



        /// <summary>
        /// Together with ComposerGetInfoType, lets callers walk the info types by index from zero
        /// to this count minus one.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetNumInfoTypes",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerGetNumInfoTypes();

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetInfoType",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr ComposerGetInfoType_Raw(int index);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetNumInfo",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerGetNumInfo(string infoType);

        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetInfo",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int ComposerGetInfo_Raw(int index, string infoType, ref IntPtr outInfo);

        /// <summary>
        /// This count is added to the regular format count in GetFormatIndex, so deprecated formats
        /// are searched by index after the current ones.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerGetNumDepricatedFormats",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int ComposerGetNumDepricatedFormats();


        [System.Runtime.InteropServices.DllImport(ComposerDLLName, EntryPoint = "ComposerCreateElement",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern System.IntPtr ComposerCreateElement(IntPtr document, string elemName);

        #endregion


        /// <summary>
        /// Yields null when the library returns no pointer; callers here treat both null and "" as
        /// no error.
        /// </summary>
        static public string ComposerGetLastError(IntPtr document)
        {
            IntPtr ptrString = ComposerGetLastError_Raw(document);
            if (ptrString != IntPtr.Zero)
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrString);
            }

            return null;
        }

        static public System.IntPtr ComposerOpenDocumentFromMemory(string data, string searchPath, string appUrl)
        {
            // The text is sent as UTF-8 bytes. There is no length, so a terminating zero marks the
            // end of the data.
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(data + "\0");
            // The searchPath and appUrl strings go over as ANSI because of the import's CharSet.
            return ComposerOpenDocumentFromMemory_Raw(buff, searchPath, appUrl);
        }

        /// <summary>
        /// Passes the byte count instead of relying on a terminator, so no zero is appended; for
        /// "héllo" (five characters), six UTF-8 bytes are sent with a length of 6. A zero engine
        /// pointer is passed.
        /// </summary>
        static public System.IntPtr ComposerOpenDocumentFromMemorySendLen(string data, string searchPath, string appUrl)
        {
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(data);
            return ComposerOpenDocumentFromMemory3_Raw(IntPtr.Zero, buff, buff.Length, searchPath, appUrl);
        }

        /// <summary>
        /// The zero-terminated data and a zero engine pointer are forwarded, together with the
        /// allowJavaScript flag as one byte.
        /// </summary>
        static public System.IntPtr ComposerOpenDocFromMemorySetSafe(string data, bool allowJavaScript)
        {
            // No length is passed, so a terminating zero marks the end of the data.
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(data + "\0");
            return ComposerOpenDocFromMemSetSafe_Raw(IntPtr.Zero, buff, allowJavaScript);
        }

        /// <summary>
        /// The library's return code is passed through unchanged; outShortNamespace is null when no
        /// string pointer came back.
        /// </summary>
        static public int ComposerGetShortNamespaceName(System.IntPtr document, string inLongNamespace, out string outShortNamespace)
        {
            IntPtr ptrString = IntPtr.Zero;

            int retVal = ComposerGetShortNamespaceName_Raw(document, inLongNamespace, ref ptrString);
            outShortNamespace = null;

            if (ptrString != IntPtr.Zero)
            {
                outShortNamespace = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrString);
            }

            return retVal;
        }

        /// <summary>
        /// The native IntPtr result is returned as-is; propValue stays null when the library
        /// supplies no value pointer.
        /// </summary>
        static public System.IntPtr ComposerGetProperty(IntPtr item, string propName, out string propValue)
        {
            propValue = null;
            IntPtr ptrString = IntPtr.Zero;

            IntPtr retVal = ComposerGetProperty_Raw(item, propName, ref ptrString);
            if (ptrString != IntPtr.Zero)
            {
                propValue = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrString);
            }

            return retVal;
        }


        
        
        /// <summary>
        /// The bytes are encoded through the library, and its text output is copied into
        /// encodedData. The method returns the native encoded length, or -1 with encodedData null
        /// when no output buffer comes back.
        /// </summary>
        static public int EncodeFileForXMLOutput(byte[] imagefileAsArray, out string encodedData)
        {
            IntPtr encoded = IntPtr.Zero;
            // The native call takes a raw pointer, so the managed bytes are copied into an
            // unmanaged block, which is freed straight after the call because the output lives in
            // a separate buffer.
            IntPtr unmanaged = Marshal.AllocHGlobal(imagefileAsArray.Length);
            Marshal.Copy(imagefileAsArray, 0, unmanaged, imagefileAsArray.Length);

            int encodedLen = EncodeFileForXMLOutput_Raw(unmanaged, imagefileAsArray.Length, ref encoded);

            Marshal.FreeHGlobal(unmanaged);

            encodedData = null;
            if (encoded != IntPtr.Zero)
            {
                // The text is read as zero-terminated ANSI, so its end is found by the terminator,
                // not by encodedLen; the library buffer is released only after the copy.
                encodedData = Marshal.PtrToStringAnsi(encoded);
                FreeRenderedMemory_Raw(encoded);
                return encodedLen;
            }

            return -1;
        }

        /// <summary>
        /// Decodes text from EncodeFileForXMLOutput back into imagefileAsArray, which the caller
        /// must size to at least binaryFileLen. If the library returns no buffer, the array is left
        /// untouched.
        /// </summary>
        static public void DecodeFileFromXMLInput(string encodedFile, int encodedLen, int binaryFileLen, byte[] imagefileAsArray)
        {
            IntPtr decoded = IntPtr.Zero;

            // Makes a zero-terminated ANSI copy of the text in unmanaged memory, which is freed as
            // soon as the native call returns.
            IntPtr encoded = Marshal.StringToHGlobalAnsi(encodedFile);
            DecodeFileFromXMLInput_Raw(encoded, encodedLen, binaryFileLen, ref decoded);
            Marshal.FreeHGlobal(encoded);
            if (decoded != IntPtr.Zero)
            {
                // Exactly binaryFileLen bytes are copied, whatever the decoded buffer actually
                // holds.
                Marshal.Copy(decoded, imagefileAsArray, 0, binaryFileLen);

                FreeRenderedMemory_Raw(decoded);
            }
        }


        #region Get Info Wrappers

        /// <summary>
        /// Returns null when the library has no type name for the index.
        /// </summary>
        static public string ComposerGetInfoType(int index)
        {
            IntPtr ptrString = IntPtr.Zero;

            ptrString = ComposerGetInfoType_Raw(index);

            if (ptrString != IntPtr.Zero)
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrString);
            }

            return null;
        }

        /// <summary>
        /// outInfo is null when no string comes back; the native return code is passed through.
        /// </summary>
        static public int ComposerGetInfo(int index, string infoType, out string outInfo)
        {
            outInfo = null;
            IntPtr ptrString = IntPtr.Zero;

            int ret = ComposerGetInfo_Raw(index, infoType, ref ptrString);
            if (ptrString != IntPtr.Zero)
            {
                outInfo = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrString);
            }
            return ret;
        }

        #endregion

        #region Utility Functions
        /// <summary>
        /// Throws when no document is open, such as before Open or after Close, or after the
        /// library returned a zero handle.
        /// </summary>
        private void CheckDocument()
        {
            if (m_document == IntPtr.Zero)
                throw new ComposerError("No document");
        }

        /// <summary>
        /// The last error is always read from m_document, even when the preceding call acted on an
        /// item or child handle.
        /// </summary>
        private void CheckError() 
        {
            string str = ComposerGetLastError(m_document);
            if (str != null && str.Length > 0)
                throw new ComposerError(str);
        }

        /// <summary>
        /// A one-shot static path that opens the text using the length-passing variant, renders to
        /// a file and closes. It neither reads nor changes any instance's m_document.
        /// </summary>
        static public void OpenRenderClose(string data, string searchPath, string appUrl,  
                                           string outputFilename, string formatName,
                                           string tempDir, int tempFileLifeTimeInSeconds, string serverPath)
        {
            IntPtr doc = IntPtr.Zero;
            doc = ComposerOpenDocumentFromMemorySendLen(data, searchPath, appUrl);
            // Thrown before the try block, so a zero handle never reaches ComposerClose.
            if (doc == IntPtr.Zero)
                throw new ComposerError("No document");
            try
            {
                string str = ComposerGetLastError(doc);
                if (str != null && str.Length > 0)
                    throw new ComposerError(str);
                // Success is judged by the last-error text read afterwards, not by the returned
                // int.
                ComposerRenderDocument(doc, outputFilename, formatName, tempDir, tempFileLifeTimeInSeconds, serverPath);
                str = ComposerGetLastError(doc);
                if (str != null && str.Length > 0)
                    throw new ComposerError(str);
            }
            finally
            {
                // Runs even when either error check throws, so the handle is released on every
                // path after a successful open.
                if (doc != IntPtr.Zero)
                    ComposerClose(doc);
            }
        }

        #endregion

        // this will be used for all open calls and child cals
        IntPtr m_document = IntPtr.Zero;

        public ComposerWrapper()
        {
        }

        /// <summary>
        /// Any document already held is closed first, so an instance never holds more than one
        /// handle.
        /// </summary>
        public void Open(string filename, string searchPath, string appUrl)
        {
            if (m_document != IntPtr.Zero)
                Close();
            m_document = ComposerOpen(filename, searchPath, appUrl);
            // CheckDocument must come first, because CheckError reads the error from the handle
            // just stored.
            CheckDocument();  //try to catch all errors here
            CheckError();
        }

        /// <summary>
        /// Same sequence as Open, but the text is sent zero-terminated through
        /// ComposerOpenDocumentFromMemory.
        /// </summary>
        public void OpenFromMemory(string data, string searchPath, string appUrl) 
        {
            if (m_document != IntPtr.Zero)
                Close();
            m_document = ComposerOpenDocumentFromMemory(data, searchPath, appUrl);
            CheckDocument();  //try to catch all errors here
            CheckError();
        }

        /// <summary>
        /// A second call only resets the field, because the handle is zeroed after the first close
        /// and ComposerClose is skipped when it is zero.
        /// </summary>
        public void Close()
        {
            if (m_document != IntPtr.Zero)
                ComposerClose(m_document);
            m_document = IntPtr.Zero;
        }

        /// <summary>
        /// Like most instance operations, this follows the pattern of checking the handle, calling
        /// the library and then checking the last error.
        /// </summary>
        public void SetAppUrl(string url)
        {
            CheckDocument();
            ComposerSetAppUrl(m_document, url);
            CheckError();
        }

        /// <summary>
        /// shortNs is null when the library returns no string.
        /// </summary>
        public void GetShortNamespaceName(string longNs, out string shortNs)
        {
            CheckDocument();
            ComposerGetShortNamespaceName(m_document, longNs, out shortNs);
            CheckError();
        }

        /// <summary>
        /// The item handle is passed through and the result is returned without interpretation;
        /// only the error check uses m_document.
        /// </summary>
        public IntPtr GetFirst(IntPtr item, string type)
        {
            CheckDocument();
            IntPtr ret = ComposerGetFirst(item, type);
            CheckError();
            return ret;
        }

        /// <summary>
        /// Called with the handle obtained from GetFirst or a previous GetNext, using the same type
        /// string.
        /// </summary>
        public IntPtr GetNext(IntPtr item, string type)
        {
            CheckDocument();
            IntPtr ret = ComposerGetNext(item, type);
            CheckError();
            return ret;
        }

        /// <summary>
        /// Returns the raw handle, which is zero when no document is open.
        /// </summary>
        public IntPtr GetDocument()
        {
            return m_document;
        }

        /// <summary>
        /// Get a property and return its value
        /// </summary>
        public void GetProperty(IntPtr item, string propName, out string outValue)
        {
            CheckDocument();
            ComposerGetProperty(item, propName, out outValue);
            CheckError();
        }

        /// <summary>
        /// Returns null when the property has no value.
        /// </summary>
        public String GetPropertyString(IntPtr item, string propName)
        {
            string str;
            GetProperty(item, propName, out str);
            return str;
        }

        /// <summary>
        /// Null or "" gives 0; any other text goes to Convert.ToInt32, which throws FormatException
        /// for non-numeric text and OverflowException outside the Int32 range.
        /// </summary>
        public int GetPropertyInt(IntPtr item, string propName) 
        {
            string str;
            GetProperty(item, propName, out str);
            if (str != null && str.Length > 0)
                return Convert.ToInt32(str);
            return 0;
        }

        /// <summary>
        /// The text is parsed as Int64 and cast; in a 32-bit process, a value outside the Int32
        /// range makes the cast throw OverflowException.
        /// </summary>
        public IntPtr GetPropertyIntPtr(IntPtr item, string propName)
        {
            string str;
            GetProperty(item, propName, out str);
            if (str != null && str.Length > 0)
                return (IntPtr)Convert.ToInt64(str);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Null or "" gives 0.0; other text is parsed with the current culture, as written by the
        /// double overload of SetProperty.
        /// </summary>
        public double GetPropertyDouble(IntPtr item, string propName) 
        {
            string str;
            GetProperty(item, propName, out str);
            if (str != null && str.Length > 0)
                return Convert.ToDouble(str);
            return 0.0;
        }

        /// <summary>
        /// Only the first character counts after lowering: "True", "t" and "tomato" all give true,
        /// while "1", "yes", null and "" give false.
        /// </summary>
        public bool GetPropertyBool(IntPtr item, string propName) 
        {
            string str;

            GetProperty(item, propName, out str);
            if (str != null && str.Length > 0)
            {
                if (str.ToLower()[0] == 't')
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// The other SetProperty overloads format their values as text and route them through here.
        /// </summary>
        public void SetProperty(IntPtr item, string propName, string propValue)
        {
            CheckDocument();
            ComposerSetProperty(item, propName, propValue);
            CheckError();
        }

        public void SetProperty(IntPtr item, string propName, bool propValue)
        {
            // Writes "true" or "false", both of which GetPropertyBool reads back correctly.
            string str = "true";

            if (!propValue)
                str = "false";

            SetProperty(item, propName, str);
        }

        public void SetProperty(IntPtr item, string propName, int val)
        {
            string str = val.ToString();
            SetProperty(item, propName, str);
        }

        public void SetProperty(IntPtr item, string propName, double val)
        {
            // ToString uses the current culture, so under a comma-decimal culture 1.5 is written
            // as "1,5"; GetPropertyDouble parses it back the same way in that culture.
            string str = val.ToString();
            SetProperty(item, propName, str);
        }

        /// <summary>
        /// The result code from ComposerExpand is not returned; failure shows up only as a thrown
        /// last-error text.
        /// </summary>
        public void Expand(IntPtr item, string expandClass)
        {
            CheckDocument();
            ComposerExpand(item, expandClass);
            CheckError();
        }

        public int NumberOfAppTagsFrom(string url)
        {
            CheckDocument();
            int retVal = ComposerNumberOfAppTagsFrom(m_document, url);
            CheckError();
            return retVal;
        }

        /// <summary>
        /// Acts on the whole open document rather than on a single item.
        /// </summary>
        public void ClearExpansions()
        {
            CheckDocument();
            ComposerClearExpansions(m_document);
            CheckError();
        }

        /// <summary>
        /// Writes to outputFilename in the named format; errors are reported only through the
        /// last-error check.
        /// </summary>
        public void RenderDocument(string outputFilename, string formatName, string tempDir, int tempFileLifeTimeInSeconds, string serverPath)
        {
            CheckDocument();
            ComposerRenderDocument(m_document, outputFilename, formatName, tempDir, tempFileLifeTimeInSeconds, serverPath);
            CheckError();
        }

        /// <summary>
        /// Returns the library's int result unchanged.
        /// </summary>
        public int RemoveChild(IntPtr parent, IntPtr child)
        {
            CheckDocument();
            int ret = ComposerRemoveChild(parent, child);
            CheckError();
            return ret;
        }

        /// <summary>
        /// index is forwarded unchanged as the insertion position under parent.
        /// </summary>
        public void AddChild(IntPtr parent, IntPtr child, int index)
        {
            CheckDocument();
            ComposerAddChild(parent, child, index);
            CheckError();
        }

        /// <summary>
        /// The new element handle comes from the open document and is returned as-is.
        /// </summary>
        public IntPtr CreateElement(string elem)
        {
            CheckDocument();
            IntPtr ce = ComposerCreateElement(m_document, elem);
            CheckError();
            return ce;
        }

        /// <summary>
        /// Counts the entries of the format-name info type, which gives the number of current
        /// format indexes.
        /// </summary>
        static public int GetNumComposerFormats()
        {
            return ComposerGetNumInfo(ComposerWrapper.Composer_FORMAT_NAME);
        }

        static public int GetNumComposerDepricatedFormats()
        {
            return ComposerGetNumDepricatedFormats();
        }
        
        /// <summary>
        /// Builds "{Temporary " + short description + "}", so a description "X" yields "{Temporary
        /// X}", and a null description yields "{Temporary }". The format name for the same index is
        /// returned through outFormat.
        /// </summary>
        static public string GetTempComposerFileName(int index, out string outFormat)
        {
            string prefix = "{Temporary ";
            string description;
            outFormat = null;

            ComposerWrapper.ComposerGetInfo(index, ComposerWrapper.Composer_FORMAT_SHORT_DESCRIPTION, out description);
            ComposerWrapper.ComposerGetInfo(index, ComposerWrapper.Composer_FORMAT_NAME, out outFormat);

            string outString = prefix + description;
            outString += "}";

            return outString;
        }

        #region Create File BrowseFormats helpers


        /// <summary>
        /// A predicate on a format name that decides whether BuildBrowseFormatString includes that
        /// format.
        /// </summary>
        public delegate bool AppendBrowseFormatCallback(string format);

        /// <summary>
        /// Compares filename against each index's "{Temporary ...}" name. On a match, outFormat
        /// holds that index's format name; with no match, it holds the last index's name, or null
        /// when there are no formats.
        /// </summary>
        static public bool IsDefaultFormat(string filename, out string outFormat)
        {
            int num = ComposerWrapper.GetNumComposerFormats();
            outFormat = null;
            for (int i = 0; i < num; i++)
            {
                outFormat = null;
                string fName = ComposerWrapper.GetTempComposerFileName(i, out outFormat);

                if (filename == fName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An exact, case-sensitive test for "xml".
        /// </summary>
        static public bool AppendIfXML(string format)
        {
            if (format == "xml")
                return true;

            return false;
        }

        /// <summary>
        /// The inverse of AppendIfXML, so together the two split the formats without overlap.
        /// </summary>
        static public bool AppendIfNotXML(string format)
        {
            if (format != "xml")
                return true;

            return false;
        }

        /// <summary>
        /// Accepts every format; BuildTotalBrowseFormatString uses it.
        /// </summary>
        static public bool AppendAll(string format)
        {
            return true;
        }

        /// <summary>
        /// For each accepted index, appends "description|pattern" and joins the tokens with '|',
        /// then adds one final '|'. Two accepted formats give "A|*.a|B|*.b|", and none give "|".
        /// </summary>
        static public string BuildBrowseFormatString(AppendBrowseFormatCallback callback)
        {
            int num = ComposerWrapper.GetNumComposerFormats();
            string browseFormats = "";

            for (int i = 0; i < num; i++)
            {
                string fFormat = null; string descr = null; string name;
                ComposerWrapper.ComposerGetInfo(i, ComposerWrapper.Composer_FORMAT_NAME,
                    out name);
                ComposerWrapper.ComposerGetInfo(i, ComposerWrapper.Composer_FORMAT_FILE_SELECTION,
                    out fFormat);
                ComposerWrapper.ComposerGetInfo(i, ComposerWrapper.Composer_FORMAT_DESCRIPTION,
                    out descr);

                // Only the format name goes to the callback; the description and file-selection
                // values are read for every index whether or not it is accepted.
                if (callback(name))
                {
                    // The separator goes in only between tokens; the trailing one is added after
                    // the loop.
                    if (browseFormats.Length > 0)
                        browseFormats += "|";

                    string token = "";
                    token += descr;
                    token += "|";
                    token += fFormat;
                    browseFormats += token;
                }
            }

            browseFormats += "|";
            return browseFormats;
        }

        /// <summary>
        /// true lists only the "xml" format, and false lists all the others.
        /// </summary>
        static public string BuildBrowseFormatString(bool doXML)
        {
            AppendBrowseFormatCallback NotXML = new AppendBrowseFormatCallback(ComposerWrapper.AppendIfNotXML);
            AppendBrowseFormatCallback OnlyXML = new AppendBrowseFormatCallback(ComposerWrapper.AppendIfXML);

            if (doXML )
                return ComposerWrapper.BuildBrowseFormatString(OnlyXML);
            return ComposerWrapper.BuildBrowseFormatString(NotXML);
        }


        static public string BuildTotalBrowseFormatString()
        {
            return ComposerWrapper.BuildBrowseFormatString(ComposerWrapper.AppendAll);
        }



        #endregion


        /// <summary>
        /// Searches the current and then the deprecated format indexes for a file-selection entry
        /// matching the path's extension, case-insensitively. Returns the first matching index, or
        /// -1 when there is none.
        /// </summary>
        static public int GetFormatIndex(string fullFilePath)
        {
            string ext = System.IO.Path.GetExtension(fullFilePath);
            int count = GetNumComposerFormats();
            count += GetNumComposerDepricatedFormats();
            bool found = false;
            int index = 0;
            for (index = 0; index < count && found == false; index++)
            {
                string selection = null;
                ComposerWrapper.ComposerGetInfo(index, ComposerWrapper.Composer_FORMAT_FILE_SELECTION,
                    out selection);
                char[] arrSeps = new char[1] { ';' };
                // A selection value may hold several patterns separated by ';', and each one is
                // tested.
                string[] arrExt = selection.Split(arrSeps);
                for (int j = 0; j < arrExt.Length && found == false; j++)
                {
                    // For an entry such as "*.abc", this leaves ".abc", the same form as
                    // Path.GetExtension returns. A path with no extension gives "", which matches
                    // only a one-character entry.
                    string s = arrExt[j].Substring(1);  // skip first character
                    if (s.ToLower() == ext.ToLower())
                        found = true;
                }
            }
            if (found)  // on a successful find, it break just after incrementing
                return index - 1;
            return -1;
        }

        /// <summary>
        /// Falls back to "xml" when no format matches the extension; otherwise the matched index's
        /// format name is returned.
        /// </summary>
        static public string GetFormat(string fullFilePath)
        {
            string defaultFormat = "xml";
            int fNdx = ComposerWrapper.GetFormatIndex(fullFilePath);
            if (fNdx != -1)
                ComposerWrapper.ComposerGetInfo(fNdx, ComposerWrapper.Composer_FORMAT_NAME,
                    out defaultFormat);
            return defaultFormat;
        }
    } // ComposerWrapper
} // namespace TaldaRio
