using System;

namespace TaldaRio
{
    /// <summary>
    /// Raised by ComposerWrapper when the composer engine has no document or reports an error.
    /// </summary>
    public class ComposerError : Exception
    {
        public ComposerError(string strMessage) : base(strMessage)
        {
        }
    }
}
