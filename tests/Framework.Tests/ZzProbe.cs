namespace Framework.Tests
{
    public class ZzProbe
    {
        public object B() { return typeof(System.Configuration.ConfigurationManager); }
        public object C() { return new Framework.Common.ClientServices.RetrySettings(); }
    }
}
