/*
 * Declares progress reporting: setting text, optionally forced, setting a progress value, and a
 * cancel request.
 */
using System;
using Ionic.Zip;

namespace TaldaRio._7ZipClient
{
    public interface IProgress
    {
        bool SetText(string strText, bool bForce);
        bool SetText(string strText);
        bool SetProgress(double dProgress);
        bool RequestCancel();
    }
}
