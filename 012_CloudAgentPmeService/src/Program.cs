namespace DraveDex.Cloud.Agent.Pme.Service
{
  /// <summary>
  /// Service entrance program.
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      new CloudAgentServiceProgram().Main(args);
    }
  }
}
