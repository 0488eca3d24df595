namespace Framework.Interfaces.Security
{
    public enum AccessLevel
    {
        None = 0,

        Observer = 1,

        User = 2,

        Controller = 3,

        Operator = 4,

        Supervisor = 5
    }
}
