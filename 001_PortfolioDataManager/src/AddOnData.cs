/*
 * Builds the list of uninstall entries that are older vintages of the products the user selected
 * to install. Each selected install node is first matched to install vintages by standardized
 * product name and by description prefix. Each matched install vintage is then compared with the
 * uninstall vintages to find older ones of the same product and basename. Uninstall entries whose
 * text equals such a vintage's description are collected into m_ListAddOnOnly. For Portfolio, an
 * entry is collected only when both names carry the same add-on qualifier.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PortfolioDataManager
{
    class AddOnData
    {
        public List<IUninstall> m_ListAddOnOnly = new List<IUninstall>();

        public AddOnData(WizardUninstall wizardUninstall, WizardInstall wizardInstall)
        {
            // With either wizard missing or nothing selected, m_ListAddOnOnly stays empty.
            if (wizardUninstall == null || wizardInstall == null)
            {
                return;
            }

            if (wizardInstall.m_ListSelectedNodes.Count == 0)
            {
                return;
            }
            foreach(InstallProduct install in wizardInstall.m_ListSelectedNodes)
            {
                String localProductName = Constants.StandardProductName(install.m_strProduct);
                // An install vintage applies to this node only when its product equals the
                // standardized name and the node's display text starts with the vintage's
                // description.
                foreach(BaseVintage v in wizardInstall.m_InstallVintage)
                {
                    if (localProductName != v.m_strProduct)
                    {
                        continue;
                    }
                    String installName = install.ToString();
                    if (!installName.StartsWith(v.m_strDescription))
                    {
                        continue;
                    }

                    foreach (BaseVintage u in wizardUninstall.m_UninstallVintage)
                    {
                        // NewerVintage holds only when product and basename match and v's vintage
                        // string sorts above u's ignoring case, so u is an older vintage.
                        if (!v.NewerVintage(u))
                        {
                            continue;
                        }
                        foreach (IUninstall uninstall in wizardUninstall.m_ListUninstalls)
                        {
                            // Uninstall entries are tied to vintage u by exact, case-sensitive
                            // equality of their text with u's description.
                            if (uninstall.ToString() != u.m_strDescription)
                            {
                                continue;
                            }
                            // some info might be in name but not in BaseVintage
                            // e.g. Portfolio (Allocate) vs Portfolio
                            // e.g. Portfolio (Allocate & Solocast) vs Portfolio 
                            if (install.m_strProduct == "Portfolio")
                            {
                                // The combined qualifier is tested first; a Portfolio install name
                                // with none of the three qualifiers adds nothing.
                                if (installName.Contains("(Allocate & Solocast)") && u.m_strDescription.Contains("(Allocate & Solocast)"))
                                {
                                    m_ListAddOnOnly.Add(uninstall);
                                }
                                else if (installName.Contains("(Allocate)") && u.m_strDescription.Contains("(Allocate)"))
                                {
                                    m_ListAddOnOnly.Add(uninstall);
                                }
                                else if (installName.Contains("(Solocast)") && u.m_strDescription.Contains("(Solocast)"))
                                {
                                    m_ListAddOnOnly.Add(uninstall);
                                }
                            }
                            else
                            {
                                // For every product other than Portfolio, each entry matched by
                                // description is added.
                                m_ListAddOnOnly.Add(uninstall);
                            }
                        }
                    } // foreach (BaseVintage u in uninstallVintage)
                }// foreach (BaseVintage v in installVintage)
            }// foreach (InstallProduct install in m_ListSelectedNodes)
        } // ctor

    } // class AddOnData
}
