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

        /// <summary>The parameters as an array (as SqlParameterCollection.AddRange takes them).</summary>
        public static implicit operator SqlParameter[](ParameterCollection parameters) => new System.Collections.Generic.List<SqlParameter>(parameters).ToArray();

        public void AddInputParameter(string name, object value)
        {
            Add(new SqlParameter(name, value) { Direction = ParameterDirection.Input });
        }
    }
}
