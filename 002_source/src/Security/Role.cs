/*
 * Lists roles with implicit values counted from None as zero in declaration order, so inserting or
 * moving a member shifts the value of every member after it.
 */
namespace Framework.Interfaces.Security
{
    public enum Role
    {
        None, 
        Administrator, 
        IonController,
        IonObserver,
        IonOperator,
        IonSupervisor,
        IonUser,
        Observer,
        PowerUser,
        User,
        Engineer,
        Instructor,
        SeniorTechnician,
        Technician,
        WindowsAdministrator,
        WindowsEngineer,
        WindowsInstructor,
        WindowsTechnician
    }
}
