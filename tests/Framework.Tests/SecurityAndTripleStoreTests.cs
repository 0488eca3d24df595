/*
 * Exercises identity strings of the form type:source:id:name, the authorization extension methods
 * that read roles, privileges and names, and triples and resources compared as values. The tests
 * share no state. The Model prefix and the NameOf helper build equal triples on demand, so two
 * calls with the same arguments give triples that the collection treats as one.
 */
namespace Framework.Tests
{
    using System;
    using Framework.Interfaces.Metadata.TripleStore;
    using Framework.Interfaces.Security;
    using Xunit;

    public class SecurityAndTripleStoreTests
    {
        [Fact]
        public void PmeIdentity_ParsesWritesAndMatchesIgnoringCaseAndName()
        {
            // Spaces around every part are trimmed in the stored value.
            var identity = new PmeIdentity(" windowsuser : CORP : S-1-5-21 : jdoe ");
            Assert.Equal("windowsuser:CORP:S-1-5-21:jdoe", identity.Value);

            // Type and source differ from the first identity only in case, and the name part is
            // left off.
            var shortForm = new PmeIdentity("WINDOWSUSER:corp:s-1-5-21");
            Assert.Equal("s-1-5-21", shortForm.Name); // without a name part the id is used
            // Equality and ordering compare type, source and id without regard to case and ignore
            // the name, so these two identities count as equal.
            Assert.True(identity.Equals(shortForm));
            Assert.True(identity == shortForm);
            Assert.Equal(0, identity.CompareTo(shortForm));
            // AreEqual applies the same rule to raw strings, here to one whose name part is empty.
            Assert.True(PmeIdentity.AreEqual(identity.Value, "windowsuser:corp:S-1-5-21:"));
            // The id is the same, but the type is internal and the source is database, so the
            // identities differ.
            Assert.False(identity.Equals(PmeIdentity.FromInternalUser("S-1-5-21")));
            // FromInternalUser puts the internal type and the database source before the id and
            // adds the name user after it.
            Assert.Equal("internal:database:7:user", PmeIdentity.FromInternalUser("7").Value);
        }

        [Fact]
        public void PmeIdentity_RejectsMalformedIdentifiers()
        {
            // Two parts are too few for an identity.
            Assert.False(PmeIdentity.IsValidString("internal:database"));
            // A part that is only blank is refused.
            Assert.Throws<ArgumentException>(() => new PmeIdentity("internal: :7:bob"));
            // Comparing with a string that is not a valid identity gives false rather than an
            // exception.
            Assert.False(PmeIdentity.FromInternalUser("7").Equals("internal:database"));
            // A colon inside a part is refused, since the colon separates the parts.
            Assert.Throws<ArgumentException>(() => PmeIdentity.CreatePmeIdentityId("internal", "data:base", "7", "bob"));
        }

        [Fact]
        public void UserAuthorizationExtensions_EvaluateRolesPrivilegesAndNames()
        {
            var windowsUser = new UserAuthorization { Roles = new[] { "Operator", "Administrator" }, Privileges = new[] { "ViewAlarms" } };
            windowsUser.UserIdentity = new UserIdentity("windowsuser:CORP:S-1-5-21:jdoe");

            Assert.True(windowsUser.IsAdministrator());
            // HasRole is true when any one of the given roles is held; with none given it is
            // false.
            Assert.True(windowsUser.HasRole("Guest", "Operator"));
            Assert.False(windowsUser.HasRole());
            // Privilege names match with their case, so the lower-case name is not found.
            Assert.False(windowsUser.HasPrivilege("viewalarms"));
            // On a null authorization the extension method returns false instead of throwing.
            Assert.False(((UserAuthorization)null).HasPrivilege("ViewAlarms"));
            Assert.Equal("jdoe", windowsUser.GetDisplayName());
            // For a Windows identity the fully qualified name is the source, a backslash, then the
            // name.
            Assert.Equal(@"CORP\jdoe", windowsUser.GetFullyQualifiedName());

            var internalGroup = new UserAuthorization { UserIdentity = new UserIdentity(PmeIdentity.FromInternalGroup("12", "Operators")) };
            // An internal group's fully qualified name is its bare name.
            Assert.Equal("Operators", internalGroup.GetFullyQualifiedName());

            var unnamed = new UserAuthorization { UserIdentity = new UserIdentity(new PmeIdentity("internal", "database", "12", " ")) };
            // A blank name is dropped, and the display name falls back to the identity value with
            // an empty name part.
            Assert.Equal("internal:database:12:", unnamed.GetDisplayName());
            // Without a user identity there is no name to give, and the call throws.
            Assert.Throws<ArgumentException>(() => new UserAuthorization().GetFullyQualifiedName());
        }

        private const string Model = "uri:application-modules/power/model/";

        /// <summary>
        /// A null namespace makes the object a literal, so every triple built here links a node
        /// resource to a name literal.
        /// </summary>
        private static Triple NameOf(string node, string name)
        {
            return new Triple(new Resource(Model + "node#", node), new Resource(Model + "attribute#", "name"), GenericResource.GetSpecificResource(null, name));
        }

        [Fact]
        public void TripleCollection_TreatsValueEqualTriplesAsOne()
        {
            // The first two triples are equal by value and collapse into one entry.
            var triples = new TripleCollection(new[] { NameOf("site1", "Site 1"), NameOf("site1", "Site 1"), NameOf("site2", "Site 2") });

            Assert.Equal(2, triples.Count);
            Assert.True(triples.Contains(NameOf("site2", "Site 2")));
            Assert.True(triples.Remove(NameOf("site1", "Site 1")));
            Assert.Single(triples);

            var bounded = NameOf("site2", "Site 2");
            // Only the end time differs from the triple still in the collection.
            bounded.EndTime = new DateTimeOffset(2030, 1, 1, 0, 0, 0, TimeSpan.Zero);
            Assert.False(triples.Contains(bounded)); // validity period is part of a triple's identity
            Assert.Throws<ArgumentNullException>(() => triples.Add(null));
        }

        [Fact]
        public void GetSpecificResource_EmptyNamespaceMakesLiteral()
        {
            // An empty namespace gives a Literal whose text shows the value in brackets.
            var literal = GenericResource.GetSpecificResource(string.Empty, "42");
            Assert.IsType<Literal>(literal);
            Assert.Equal("LITERAL=[42]", literal.ToString());
            Assert.True(NameOf("site1", "Site 1").IsLiteral);

            var resource = GenericResource.GetSpecificResource(Model + "node#", "site1");
            Assert.IsType<Resource>(resource);
            // A resource prints as its namespace and name joined with nothing between them.
            Assert.Equal(Model + "node#site1", resource.ToString());
            Assert.True(resource == new Resource(Model + "node#", "site1"));
            // A triple prints as the subject, the predicate inside an arrow, the object, then a
            // bracketed tail.
            Assert.Equal(
                Model + "node#site1 --" + Model + "attribute#name--> LITERAL=[Site 1] ( ... )",
                NameOf("site1", "Site 1").ToString());
        }
    }
}
