/*
 * Gives each wizard page a fixed name it can be told apart by.
 */
namespace PortfolioDataManager
{
	internal interface IWizard
    {
        string WizardPageName { get; }
	}
}
