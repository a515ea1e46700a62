/*
 * Holds one product vintage record. Two records count as the same product when product and
 * basename match ignoring case, and a record counts as newer when its vintage string also sorts
 * higher.
 */
using System;

namespace PortfolioDataManager
{
    public class BaseVintage
    {
        internal String m_strProduct;
        internal String m_strDescription;
        internal String m_strBasename;
        internal String m_strVintage;

        public BaseVintage(String product, String description, String basename, String vintage)
        {
            // The product name is standardized so that it matches the standardized names AddOnData
            // compares against.
            m_strProduct = Constants.StandardProductName(product);
            m_strDescription = description;
            m_strBasename = basename;
            m_strVintage = vintage;
        }

        public bool SameProduct(BaseVintage u)
        {
            return String.Compare(m_strProduct, u.m_strProduct, true) == 0 && String.Compare(m_strBasename, u.m_strBasename, true) == 0;
        }
        public bool NewerVintage(BaseVintage u)
        {
            // The vintage comparison is textual and ignores case, so "2020" against "2019" gives a
            // positive result.
            return SameProduct(u) && String.Compare(m_strVintage, u.m_strVintage, true) > 0;
        }
    } // BaseVintage
} // Namespace
