/*
 * Kinds of resource a team can relate to, numbered implicitly from None as zero.
 */
namespace Framework.Interfaces.Teams
{
    public enum CommonResourceType
    {
        None,

        Team,

        Dashboard,

        Trend,

        Device,

        Node,

        Application,

        Report,

        Alarm
    }
}
