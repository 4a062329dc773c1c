using System.Collections.Generic;

namespace LANNOLIX.Updater
{
    /// <summary>
    /// Release notes of one locale as the update server sends them.
    /// </summary>
    public class ReleaseNotes
    {
        public class NotesSection
        {
            public string Header;
            public List<string> LineItems;
        }

        public string Version;
        public string Date;
        public List<NotesSection> Notes;
        public string SupportInfo;
    }
}
