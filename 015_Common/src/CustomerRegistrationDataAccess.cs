/*
 * Reads and writes customer registration settings as name/value rows through the dbo.spRegistry
 * stored procedures on the "ION_Network" connection. Each ConfigurationKey name is matched by
 * reflection to a same-named property of RegistrationInformation. Both methods open one
 * connection, walk the enum values in declaration order, skip every key up to and including
 * ContractId, and run one stored-procedure call per remaining key. A SqlException from any call is
 * rethrown as InvalidOperationException with the original kept as the inner exception, which stops
 * the rest of the loop.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Framework.Common;
using Framework.Common.Factory;
using Framework.Interfaces.Registration;
using ValreNex.Configuration.IONEnterprise;
using ConnectionStringProvider = ValreNex.Configuration.IONEnterprise.ConnectionStringProvider;

namespace CustomerRegistration.Common
{
    [FactoryTarget(typeof(IRegistrationDataAccess), "Production")]
    public class CustomerRegistrationDataAccess : IRegistrationDataAccess
    {
        /// <summary>
        /// Used only to create a fresh connection inside each public method; each connection is
        /// disposed when its using block ends.
        /// </summary>
        private readonly ConnectionStringProvider _connectionStringProvider;

        public CustomerRegistrationDataAccess()
        {
            _connectionStringProvider = new ConnectionStringProvider();
        }

        public RegistrationInformation GetRegistrationInformation()
        {
            RegistrationInformation registrationInformation = new RegistrationInformation();

            using (SqlConnection dbConnection = _connectionStringProvider.GetConnection("ION_Network"))
            {
                dbConnection.Open();

                foreach (ConfigurationKey key in Enum.GetValues(typeof(ConfigurationKey)))
                {
                    // Compares the underlying enum integers, so BfoAccountId (0) and ContractId
                    // (1) are never read here; reordering the enum members would change which keys
                    // are skipped.
                    if (key <= ConfigurationKey.ContractId)
                        continue;

                    using (SqlCommand getItemCommand = new SqlCommand("dbo.spRegistry_GetItem", dbConnection))
                    {
                        // The enum name is both the registry row name and the property name looked
                        // up on RegistrationInformation, so all three must match exactly.
                        string name = key.ToString();
                        getItemCommand.CommandType = CommandType.StoredProcedure;
                        getItemCommand.Parameters.AddWithValue("@Name", name);

                        try
                        {
                            using (SqlDataReader reader = getItemCommand.ExecuteReader())
                            {
                                // If the result set has no Value column this throws
                                // IndexOutOfRangeException, which is not a SqlException and so is
                                // not wrapped by the catch below.
                                int valueOrdinal = reader.GetOrdinal("Value");
                                while (reader.Read())
                                {
                                    // A database NULL becomes a null string rather than an
                                    // exception.
                                    string value = reader.IsDBNull(valueOrdinal) ? null : reader.GetString(valueOrdinal);
                                    // With several rows the last one wins; with no rows, or no
                                    // property of that name, the property keeps its previous
                                    // value. The value is always a string, so the target property
                                    // must accept one.
                                    registrationInformation.GetType().GetProperty(name)?.SetValue(registrationInformation, value);
                                }
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            throw new InvalidOperationException(
                                $"Retrieving registration information failed with following exception: {sqlException.Message}", sqlException);
                        }
                    }
                }
            }

            return registrationInformation;
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Upsert")]
        public int SaveRegistrationInformation(RegistrationInformation registrationInformation)
        {
            int nChanged = 0;

            // Null input returns 0 without opening a connection.
            if (registrationInformation == null)
                return nChanged;

            using (SqlConnection dbConnection = _connectionStringProvider.GetConnection("ION_Network"))
            {
                dbConnection.Open();
                Type configurationKeyType = typeof(ConfigurationKey);

                // Walks the same enum order as GetRegistrationInformation, with the same skip rule
                // below.
                foreach (ConfigurationKey key in Enum.GetValues(configurationKeyType))
                {
                    if (key <= ConfigurationKey.ContractId)
                        continue;

                    string name = key.ToString();
                    // Takes the enum member's Description attribute, e.g. CustomerCity gives
                    // "Registration Information Customer City"; null if the attribute is absent.
                    string description = configurationKeyType.GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description;
                    // A missing property or a null property value yields null here, which is sent
                    // as an empty string below.
                    string value = registrationInformation.GetType().GetProperty(name)?.GetValue(registrationInformation)?.ToString();

                    using (SqlCommand upsertItemCommand = new SqlCommand("dbo.spRegistry_UpsertItem", dbConnection))
                    {
                        upsertItemCommand.CommandType = CommandType.StoredProcedure;
                        // Machine is always sent as DBNull and ReadOnly as false for every key.
                        upsertItemCommand.Parameters.AddWithValue("@Machine", DBNull.Value);
                        upsertItemCommand.Parameters.AddWithValue("@Name", name);
                        upsertItemCommand.Parameters.AddWithValue("@Value", value ?? string.Empty);
                        upsertItemCommand.Parameters.AddWithValue("@ReadOnly", false);
                        upsertItemCommand.Parameters.AddWithValue("@Description", description);
                        try
                        {
                            // Assigned rather than added on each pass, so the method returns only
                            // the affected-row count of the last key processed
                            // (RegistrationEnabled), not a total.
                            nChanged = upsertItemCommand.ExecuteNonQuery();
                        }
                        catch (SqlException sqlException)
                        {
                            throw new InvalidOperationException(
                                $"Updating registration information failed with following exception:{sqlException.Message}", sqlException);
                        }
                    }

                }
            }

            return nChanged;
        }

        /// <summary>
        /// Member order matters: the skip threshold depends on ContractId's position, and the
        /// Description texts are saved with each row.
        /// </summary>
        public enum ConfigurationKey
        {
            [Description("Registration Information BFO Account ID")]
            [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Bfo")]
            BfoAccountId,
            [Description("Registration Information Contract ID")]
            ContractId,
            [Description("Registration Information Customer Company Name")]
            CustomerCompany,
            [Description("Registration Information Customer Site")]
            CustomerSite,
            [Description("Registration Information Customer City")]
            CustomerCity,
            [Description("Registration Information Customer Region/State/Province")]
            CustomerRegion,
            [Description("Registration Information Customer Country")]
            CustomerCountry,
            [Description("Registration Information Customer Postal Code")]
            CustomerPostalCode,
            [Description("Registration Information Customer Email")]
            CustomerEmail,
            [Description("Service Provider Company Name")]
            ProviderCompany,
            [Description("Service Provider Telephone Number")]
            ProviderTelephone,
            [Description("Service Provider Email")]
            ProviderEmail,
            [Description("Service Provider Website")]
            ProviderWebsite,
            [Description("Registration Enabled State")]
            RegistrationEnabled,
        }
    }
}
