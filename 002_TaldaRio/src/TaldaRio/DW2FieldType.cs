namespace TaldaRio
{
    /// <summary>
    /// Tests on the type names DataWrapC.GetFieldTypeAsString gives.
    /// </summary>
    public static class DW2FieldType
    {
        public static bool IsString(string strTypeName)
        {
            return strTypeName == DataWrapC.GetFieldTypeAsString(DataWrapC.FieldType.E_FT_V_WString);
        }
    }
}
