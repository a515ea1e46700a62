/*
 * Declares removal of a whole install, or of its add-on data only, reporting progress to a
 * WizardProgress.
 */
using System.Security;

using Microsoft.Win32;

using TaldaRio;

namespace PortfolioDataManager
{
	internal interface IUninstall
    {
        void DoUninstall(WizardProgress progress);
        void RemoveAddOnDataOnly(WizardProgress progress);
	}
}
