namespace IxleLio.Twitter
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// A friends' timeline as the Twitter web service returns it, newest status first:
    /// &lt;statuses&gt;&lt;status&gt;&lt;id/&gt;&lt;created_at/&gt;&lt;text/&gt;
    /// &lt;user&gt;&lt;id/&gt;&lt;name/&gt;&lt;screen_name/&gt;&lt;profile_image_url/&gt;&lt;/user&gt;
    /// &lt;/status&gt;…&lt;/statuses&gt;
    /// </summary>
    public class VTTimeline
    {
        #region Nested types

        /// <summary>
        /// The author of a status.
        /// </summary>
        public class VTUser
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string ScreenName { get; set; }
            public string ProfileImageURL { get; set; }
        }

        /// <summary>
        /// One status of the timeline.
        /// </summary>
        public class VTStatus
        {
            public long Id { get; set; }
            public string Text { get; set; }
            public DateTime CreatedAt { get; set; }
            public VTUser User { get; set; }
        }

        #endregion

        private List<VTStatus> statuses = new List<VTStatus>();

        /// <summary>
        /// The statuses, newest first.
        /// </summary>
        public IList<VTStatus> Statuses
        {
            get { return statuses; }
        }

        /// <summary>
        /// An empty timeline.
        /// </summary>
        public VTTimeline()
        {
        }

        /// <summary>
        /// Parses the timeline reply; throws when the reply is not a timeline or a status lacks
        /// its id or user.
        /// </summary>
        public VTTimeline(string response)
        {
            XElement root = XDocument.Parse(response).Root;
            if (root.Name != "statuses")
            {
                throw new FormatException("The reply is not a timeline: " + root.Name);
            }

            foreach (XElement status in root.Elements("status"))
            {
                XElement user = status.Element("user");
                statuses.Add(new VTStatus()
                {
                    Id = (long)status.Element("id"),
                    Text = (string)status.Element("text"),
                    CreatedAt = (DateTime)status.Element("created_at"),
                    User = new VTUser()
                    {
                        Id = (long)user.Element("id"),
                        Name = (string)user.Element("name"),
                        ScreenName = (string)user.Element("screen_name"),
                        ProfileImageURL = (string)user.Element("profile_image_url")
                    }
                });
            }
        }

        public bool Contains(long id)
        {
            foreach (VTStatus status in statuses)
            {
                if (status.Id == id)
                    return true;
            }
            return false;
        }

        public void AddStatus(VTStatus status)
        {
            statuses.Add(status);
        }
    }
}
