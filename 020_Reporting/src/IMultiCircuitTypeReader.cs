/*
 * Supplies the names of every known multi-circuit type as a list of strings.
 */
using System.Collections.Generic;

namespace ValreNex.Reporting.View.Provider
{
    public interface IMultiCircuitTypeReader
    {
        List<string> GetAllMultiCircuitTypes();
    }
}
