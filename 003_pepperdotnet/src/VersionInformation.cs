/*
 * Holds the library's version details: four version numbers plus the architecture, release type
 * and configuration type codes. All are set only in the constructor and read back through one
 * getter each.
 */
using System;

namespace pepperdotnet
{
    public class VersionInformation
    {
        private Int64 m_lMajor;
        private Int64 m_lMinor;
        private Int64 m_lService;
        private Int64 m_lRevision;
        private Int64 m_lOsArchitecture;
        private Int64 m_lReleaseType;
        private Int64 m_lConfigurationType;

        /// <summary>
        /// Arguments are stored as given, with no range checks, so any Int64, negatives included,
        /// comes back unchanged from the matching getter. All seven share one type, so callers must
        /// keep this parameter order: a swap still compiles.
        /// </summary>
        public VersionInformation(Int64 p_lMajor, Int64 p_lMinor, Int64 p_lService, Int64 p_lRevision,
            Int64 p_lOsArchitecture, Int64 p_lReleaseType, Int64 p_lConfigurationType)
        {
            m_lMajor = p_lMajor;
            m_lMinor = p_lMinor;
            m_lService = p_lService;
            m_lRevision = p_lRevision;
            m_lOsArchitecture = p_lOsArchitecture;
            m_lReleaseType = p_lReleaseType;
            m_lConfigurationType = p_lConfigurationType;
        }

        public Int64 getMajor()
        {
            return (m_lMajor);
        }

        public Int64 getMinor()
        {
            return (m_lMinor);
        }

        public Int64 getService()
        {
            return (m_lService);
        }

        public Int64 getRevision()
        {
            return (m_lRevision);
        }

        /// <summary>
        /// The architecture, release and configuration values stay raw numbers; nothing here maps
        /// them to names.
        /// </summary>
        public Int64 getOsArchitecture()
        {
            return (m_lOsArchitecture);
        }

        public Int64 getReleaseType()
        {
            return (m_lReleaseType);
        }

        public Int64 getConfigurationType()
        {
            return (m_lConfigurationType);
        }
    };
}
