/*
 * Gives each access level an explicit value from 0 to 17, so reordering the members leaves stored
 * values unchanged. None is 0, which is also the default of an unset field.
 */
namespace Framework.Interfaces.Security
{
    public enum AccessLevel
    {
        None = 0,

        Observer = 1,

        User = 2,

        Controller = 3,

        Operator = 4,

        Supervisor = 5,

        Administrator = 6,

        Engineer = 7,

        SeniorTechnician = 8,

        Instructor = 9,

        Technician = 10,

        SupervisorGroup = 11,

        SystemSetup = 12,

        Results = 13,

        Operation = 14,

        Control = 15,

        View = 16,

        Block = 17
    }
}
