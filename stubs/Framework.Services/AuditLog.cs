// Stand-in for the product's audit trail (Framework.Common.Auditing.IAuditLog): keeps each entry it is given and writes it to the trace.
namespace Framework.Services
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Framework.Common.Auditing;

    public class AuditLog : IAuditLog
    {
        /// <summary>One audit entry; User is null for a software entry, State for a user entry.</summary>
        public sealed class Entry
        {
            public string User { get; set; }

            public string ApplicationModule { get; set; }

            public string Category { get; set; }

            public string Description { get; set; }

            public object State { get; set; }
        }

        private readonly List<Entry> _entries = new List<Entry>();

        /// <summary>The entries written so far, oldest first.</summary>
        public IList<Entry> Entries
        {
            get { lock (_entries) return _entries.ToArray(); }
        }

        public void AuditUser(string user, string applicationModule, string category, string description)
        {
            Write(new Entry { User = user, ApplicationModule = applicationModule, Category = category, Description = description });
        }

        public void AuditSoftware(string applicationModule, string category, string description, object state)
        {
            Write(new Entry { ApplicationModule = applicationModule, Category = category, Description = description, State = state });
        }

        private void Write(Entry entry)
        {
            lock (_entries) _entries.Add(entry);
            Trace.WriteLine(string.Format("{0} [{1}] {2}: {3}", entry.Category, entry.ApplicationModule, entry.User, entry.Description), "Audit");
        }
    }
}
