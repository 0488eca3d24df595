// Stand-in for the reporting platform's data layer (ValreNex.Data): the parameters of a stored procedure call.
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;

namespace ValreNex.Data
{
    public class ParameterCollection : Collection<SqlParameter>
    {
        public ParameterCollection(params SqlParameter[] parameters)
        {
            foreach (var parameter in parameters)
            {
                Add(parameter);
            }
        }

        public void AddInputParameter(string name, object value)
        {
            Add(new SqlParameter(name, value) { Direction = ParameterDirection.Input });
        }
    }
}
