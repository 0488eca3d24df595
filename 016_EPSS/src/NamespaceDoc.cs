namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Documentation holder for the view provider namespace.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
