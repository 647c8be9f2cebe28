/*
 * Keeps the process-wide list of chat sessions behind one lazily created instance and offers
 * lookup by index, by XmppId and by a case-insensitive name filter. Incoming messages go through
 * AddMessage, which appends to the session whose id matches or opens a new one. Selection is
 * stored as IsSelected flags on the sessions themselves, so callers clear with ResetAllSelection
 * before SetSelected to keep a single session selected. Because the Sessions setter can swap in
 * any list, null included, most methods check for null first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xmpp
{
    public class ChatSessions
    {
        List<ChatSession> sessions;
        static ChatSessions chatSessionInstance = null;

        public int NumberOfSessions
        {
            get
            {
                if (sessions == null)
                    return 0;

                return sessions.Count;
            }
        }
        
        public List<ChatSession> Sessions 
        { 
            get
              {
                return sessions;
              }
            set
            {
                sessions = value;
            }
        }

        private ChatSessions()
        {
            sessions = new List<ChatSession>();
        }

        /// <summary>
        /// A null or empty search returns the live list itself, while a search returns a new copy.
        /// Both sides are lowercased, so "ann" matches "Joanne".
        /// </summary>
        public List<ChatSession> GetFilteredSessionList(string searchText)
        {
            if (String.IsNullOrEmpty(searchText))
                return sessions;

            var filteredList = sessions.Where(c => c.Name.ToLower().Contains(searchText.ToLower()));
            return filteredList.ToList();
        }

        /// <summary>
        /// The private constructor plus this lazy check give one shared instance for the process.
        /// </summary>
        public static ChatSessions GetInstance()
        {
            if (chatSessionInstance == null)
                chatSessionInstance = new ChatSessions();

            return chatSessionInstance;
        }

        public void AddSession(ChatSession session)
        {
            if(sessions == null)
                sessions = new List<ChatSession>();

             sessions.Add(session);
        }

        /// <summary>
        /// The new session gets sessionId, so GetSession and AddMessage find it again.
        /// </summary>
        public void AddSession(XmppId sessionId, string from, string message)
        {
            if (sessions == null)
                sessions = new List<ChatSession>();

            ChatSession session = new ChatSession();
            session.id = sessionId;
            session.AddMessage(from, message);
            sessions.Add(session);
        }

        /// <summary>
        /// Messages from A, then B, then A again give two sessions, the first holding two messages.
        /// An id not seen yet falls through to AddSession, which creates the session with this
        /// message as its first.
        /// </summary>
        public void AddMessage(XmppId sessionId, string from, string message)
        {

            foreach (ChatSession session in sessions)
            {
                // XmppId overloads ==, so this compares the ids' text.
                if (session.id == sessionId)
                {
                    session.AddMessage(from, message);
                    return;
                }
            }

            AddSession(sessionId, from, message);
        }

        /// <summary>
        /// An index past the end gives null rather than throwing.
        /// </summary>
        public ChatSession GetAt(int nIndex)
        {
            if (sessions == null)
                return null;

            if (sessions.Count == 0)
                return null;

            if (nIndex >= sessions.Count)
                return null;

            return sessions[nIndex];
        }

        public void ResetAllSelection()
        {
            if (sessions == null)
                return;

            foreach (ChatSession session in sessions)
            {
                session.IsSelected = false;
            }
        }

        /// <summary>
        /// Sets one flag without clearing the others; an index past the end is ignored.
        /// </summary>
        public void SetSelected(int nIndex)
        {
            if (sessions == null)
                return;

            if (sessions.Count == 0)
                return;

            if (nIndex >= sessions.Count)
                return;
            
            sessions[nIndex].IsSelected = true;
        }

        /// <summary>
        /// Returns the first flagged session in list order, so if several are flagged the earliest
        /// wins; GetSelectedIndex follows the same rule and gives -1 when none is flagged.
        /// </summary>
        public ChatSession GetSelected()
        {
            if (sessions == null)
                return null;

            if (sessions.Count == 0)
                return null;

            foreach (ChatSession session in sessions)
            {
                if (session.IsSelected)
                    return session;
            }
            return null;
            
        }

        public int GetSelectedIndex()
        {
            if (sessions == null)
                return -1;

            if (sessions.Count == 0)
                return -1;

            int index = 0;
            foreach (ChatSession session in sessions)
            {
                if (session.IsSelected)
                    return index;
                index++;
            }
            return -1;
        }

        public ChatSession GetSession(XmppId sessionId)
        {
            if (sessions == null)
                return null;

            if (sessions.Count == 0)
                return null;

            foreach (ChatSession session in sessions)
            {
                if (session.id == sessionId)
                    return session;
            }
            return null;

        }
    }
}
