/*
 * One excluded source name, stored in XML lists by ExtensionMethods.
 */
using System;

namespace DraveDex.Cloud.Agent.Pme
{
    [Serializable]
    public class ExcludableSource
    {
        public string SourceName { get; set; }
    }
}
