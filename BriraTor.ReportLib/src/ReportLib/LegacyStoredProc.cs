/*
 * Holds a stored procedure name together with a list of Term entries, with no behaviour of its
 * own.
 */
using System.Collections.Generic;

namespace BriraTor.ReportLib
{
    public class LegacyStoredProc
    {
        public string SpName { get; set; }

        public List<Term> terms { get; set; }
    }
}
