/*
 * Declares an empty internal class whose parameterless constructor does nothing.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider.Common
{
    internal class NamespaceDoc
    {
        public NamespaceDoc()
        {
        }
    }
}
