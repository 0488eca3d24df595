namespace DraveDex.Cloud.Core.Registration
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Identifies owner and product class.
    /// </summary>
    public class SiteIdentifier : ISiteIdentifier
    {
        /// <summary>
        /// Format used for the unique key in the unformatted identifier key.
        /// </summary>
        protected const string IdentifierKeyFormat = "N";

        /// <summary>
        /// Format used for the unique key in the dashed identifier key.
        /// </summary>
        protected const string UniqueKeyFormat = "D";

        /// <summary>
        /// Unique identifier key without dashes.
        /// </summary>
        private Guid _uniqueKey;

        /// <summary>
        /// Gets the default organizational unit to use when creating new identifier instances.
        /// </summary>
        public static readonly string DefaultOrgUnit = "001100";

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteIdentifier" /> class.
        /// </summary>
        /// <exception cref="System.FormatException">Identifier was not in a valid format. Expected identifier urn.</exception>
        public SiteIdentifier(string identifier)
        {
            // This constructor bypasses the private validating constructor. The urn regex alone
            // enforces the six-digit org unit, and a null identifier makes Regex.Match throw
            // ArgumentNullException.
            if (!this.ParseIdentifierUrn(identifier))
            {
                throw new FormatException("Identifier was not in a valid format. Expected identifier urn.");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteIdentifier" /> class.
        /// </summary>
        /// <param name="uniqueKey">Unique key value.</param>
        /// <param name="productClass">Product class value.</param>
        /// <param name="orgUnit">Organizational unit.</param>
        /// <exception cref="System.ArgumentException">Unique key cannot be the empty guid. - uniqueKey</exception>
        public SiteIdentifier(Guid uniqueKey, string productClass, string orgUnit)
            : this(productClass, orgUnit)
        {
            // Runs after the private constructor, so product class and org unit errors are
            // reported before a bad key.
            if (uniqueKey == Guid.Empty)
            {
                throw new ArgumentException("Unique key cannot be the empty guid.", nameof(uniqueKey));
            }

            this._uniqueKey = uniqueKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteIdentifier" /> class.
        /// </summary>
        /// <param name="uniqueKeyInput">The unique key input.</param>
        /// <param name="productClass">The product class.</param>
        /// <param name="orgUnit">The organizational unit.</param>
        /// <exception cref="System.FormatException">Unique key input was not in a valid format. Expected GUID.</exception>
        public SiteIdentifier(string uniqueKeyInput, string productClass, string orgUnit)
            : this(productClass, orgUnit)
        {
            // Accepts any layout Guid.TryParse understands, such as dashed, plain or braced. The
            // key is stored as a Guid, so its output form is canonical.
            if (!this.ParseIdentifierKey(uniqueKeyInput))
            {
                throw new FormatException("Unique key input was not in a valid format. Expected GUID.");
            }
        }

        /// <summary>
        /// Gets the unique key for the identifier.
        /// </summary>
        public string UniqueKey => this._uniqueKey.ToString(UniqueKeyFormat).ToLowerInvariant();

        /// <summary>
        /// Gets the unformatted unique key.
        /// </summary>
        protected string IdentifierKey => this._uniqueKey.ToString(IdentifierKeyFormat).ToLowerInvariant();

        /// <summary>
        /// Gets the identifier value for the current instance.
        /// </summary>
        public string Value
        {
            // Throws instead of returning null. Use ToString or TryGetIdentifierValue when the
            // instance may be invalid.
            get
            {
                string value;
                if (this.TryGetIdentifierValue(out value))
                {
                    return value;
                }

                throw new InvalidOperationException("Identifier is not valid and cannot be used.");
            }
        }

        /// <summary>
        /// Gets the product class identifier.
        /// </summary>
        /// <value>
        /// The product class.
        /// </value>
        public string ProductClass { get; protected set; }

        /// <summary>
        /// Gets the organizational unit for the instance.
        /// </summary>
        public string OrgUnit { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteIdentifier"/> class.
        /// </summary>
        /// <param name="productClass">Product class value.</param>
        /// <param name="organizationalUnit">The organizational unit.</param>
        /// <exception cref="ArgumentNullException">
        /// productClass
        /// or
        /// organizationalUnit
        /// </exception>
        /// <exception cref="FormatException">Organizational unit must be 6 characters.</exception>
        private SiteIdentifier(string productClass, string organizationalUnit)
        {
            if (string.IsNullOrWhiteSpace(productClass))
            {
                throw new ArgumentNullException(nameof(productClass));
            }

            if (string.IsNullOrWhiteSpace(organizationalUnit))
            {
                throw new ArgumentNullException(nameof(organizationalUnit));
            }

            // Only the length is checked here, so any six characters pass.
            if (organizationalUnit.Length != 6)
            {
                throw new FormatException("Organizational unit must be 6 characters.");
            }

            this.ProductClass = productClass;
            this.OrgUnit = organizationalUnit;
        }

        /// <summary>
        /// Parses the identifier urn.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>
        ///   <c>true</c> if the identifier was parsed correctly, <c>false</c> otherwise.
        /// </returns>
        protected bool ParseIdentifierUrn(string identifier)
        {
            // Group 1 is six digits, group 2 is word characters (no hyphens), and group 3 is 32
            // hex digits. Example: "urn:dev:ops:001100-Pump-0123456789abcdef0123456789abcdef".
            var regex = new Regex("^urn:dev:ops:(\\d\\d\\d\\d\\d\\d)-(\\w+)-([0-9A-Fa-f]{32})$");
            var match = regex.Match(identifier);

            if (!match.Success)
            {
                return false;
            }

            // These are set before the GUID is parsed, but the constructor throws on any false
            // return, so a partly filled instance is never handed out.
            this.OrgUnit = match.Groups[1].Value;
            this.ProductClass = match.Groups[2].Value;

            Guid uniqueId;
            // The regex already requires 32 hex digits, which is exactly the "N" layout.
            if (!Guid.TryParseExact(match.Groups[3].Value, "N", out uniqueId))
            {
                return false;
            }

            this._uniqueKey = uniqueId;

            return true;
        }

        /// <summary>
        /// Parses the unique key.
        /// </summary>
        /// <param name="uniqueKeyInput">The unique key input.</param>
        /// <returns>
        ///   <c>true</c> if the identifier key was parsed correctly, <c>false</c> otherwise.
        /// </returns>
        protected bool ParseIdentifierKey(string uniqueKeyInput)
        {
            Guid uniqueId;
            // A null or malformed input returns false, and the constructor turns that into
            // FormatException.
            if (!Guid.TryParse(uniqueKeyInput, out uniqueId))
            {
                return false;
            }

            this._uniqueKey = uniqueId;
            return true;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            string identifier;
            if (this.TryGetIdentifierValue(out identifier))
            {
                return identifier;
            }

            // Reached only when IsValid is false. Here the key appears in dashed form, unlike the
            // undashed key inside the urn.
            return $"INVALID:{this.OrgUnit}:{this.ProductClass}:{this.UniqueKey}";
        }

        /// <summary>
        /// Attempts to get the identifier value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if a value is set, <c>false</c> otherwise.</returns>
        protected bool TryGetIdentifierValue(out string value)
        {
            if (this.IsValid)
            {
                // The key is written as 32 lowercase hex digits, so uppercase input comes out
                // lowercase, and the result parses back through ParseIdentifierUrn.
                value = $"urn:dev:ops:{this.OrgUnit}-{this.ProductClass}-{this.IdentifierKey}";
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        public virtual bool IsValid => !string.IsNullOrWhiteSpace(this.OrgUnit)
            && !string.IsNullOrWhiteSpace(this.ProductClass)
            && this._uniqueKey != Guid.Empty;
    }
}
