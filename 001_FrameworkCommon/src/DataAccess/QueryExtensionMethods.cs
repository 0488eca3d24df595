/*
 * Extension helpers that QueryExecutor uses to find and read output parameters, map DBNull to
 * null, wrap a command's connection in an AutomaticConnection and open a connection only when it
 * is closed.
 */
using System;
using System.Data;

namespace Framework.Common.DataAccess
{
    public static class QueryExtensionMethods
    {
        // Static only.

        public static IDataParameter GetOutputParameter(this IDbCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");

            IDataParameter returnValueParameter = null;
            // Returns the first parameter whose Direction is exactly Output; InputOutput and
            // ReturnValue parameters are not matched, and null is returned when none exists.
            foreach (IDataParameter parameter in command.Parameters)
            {
                if (parameter.Direction != ParameterDirection.Output) continue;
                returnValueParameter = parameter;
                break;
            }
            return returnValueParameter;
        }

        public static object GetOutputValue(this IDbCommand command)
        {
            IDataParameter returnValueParameter = command.GetOutputParameter();
            if (returnValueParameter == null) throw new QueryExecutionException("Database command did not return an output parameter.");
            return returnValueParameter.Value.ConvertDBNullToNull();
        }

        /// <summary>
        /// DBNull.Value becomes null, and any other value, including null, is returned unchanged,
        /// so a NULL column and a missing result both read as null.
        /// </summary>
        public static object ConvertDBNullToNull(this object inputValue)
        {
            object rc = null;
            if (inputValue != DBNull.Value) rc = inputValue;
            return rc;
        }

        public static AutomaticConnection Automate(this IDbConnection connection)
        {
            return new AutomaticConnection(connection);
        }

        public static AutomaticConnection AutomateConnection(this IDbCommand command)
        {            
            if (command == null) throw new ArgumentNullException("command");
            // A command without a connection cannot be automated, so this fails before any
            // AutomaticConnection is created.
            if (command.Connection == null) throw new InvalidOperationException("The Command has a null Connection property.");
            return command.Connection.Automate();
        }

        /// <summary>
        /// Opens the connection if it was closed.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>True if the connection was actually opened, false otherwise.</returns>
        public static bool OpenIfClosed(this IDbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            // Only the Closed state triggers Open; a connection that is Open, Connecting or Broken
            // is left alone and false is returned.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
                return true;
            }

            return false;
        }
    }
}
