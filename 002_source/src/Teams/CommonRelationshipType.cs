/*
 * Kinds of team-to-resource relationship. None is zero, which is also the default.
 */
namespace Framework.Interfaces.Teams
{
    public enum CommonRelationshipType
    {
        None,
        
        ResponsibleFor,
        
        AccessTo
    }
}
