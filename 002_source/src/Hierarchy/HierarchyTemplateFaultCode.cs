/*
 * Holds fixed string codes for the ways a hierarchy template operation can fail, so callers
 * compare against a single spelling of each code.
 */
namespace Framework.Interfaces.Hierarchy
{
    public static class HierarchyTemplateFaultCode
    {
        /// <summary>
        /// This is the catch-all code for a failure that fits none of the others.
        /// </summary>
        public const string Failure = "UnspecifiedFault";
        public const string NotFound = "TemplateNotFound";
        public const string InvalidFormat = "InvalidTemplateFormat";
        public const string ServiceProblem = "ServiceProblem";
        public const string InvalidTemplateName = "InvalidTemplateName";
        public const string InvalidHierarchyTemplate = "InvalidHierarchyTemplate";
    }
}
