namespace TaldaRio
{
    /// <summary>
    /// A value with a display name; lists and tree nodes show the name.
    /// </summary>
    public class TNameValuePair<T>
    {
        public string m_strName;
        public T m_oValue;

        public TNameValuePair(string strName, T oValue)
        {
            m_strName = strName;
            m_oValue = oValue;
        }

        public override string ToString()
        {
            return m_strName;
        }
    }
}
