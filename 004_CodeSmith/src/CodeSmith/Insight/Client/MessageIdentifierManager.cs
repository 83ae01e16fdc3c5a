/*
 * Remembers the identifier of the last message sent, preferring web storage whenever an
 * HttpContext exists. SetLast writes the identifier to the session and to an HttpOnly response
 * cookie, and uses the in-memory field only when there is no context. GetLast looks in the session
 * first, then the request cookie, then the field. ClearLast expires the cookie and empties the
 * session entry and the field.
 */
using System;
using System.Web;

namespace CodeSmith.Insight.Client {
    internal class MessageIdentifierManager {
        private const string LAST_MESSAGE_IDENTIFIER_KEY = "__LastMessageIdentifier";

        private Guid _lastMessageIdentifier;

        public Guid GetLast() {
            try {
                HttpContext context = HttpContext.Current;
                if (context != null) {
                    // The session holds the boxed Guid and is cast directly. The cookie holds its
                    // string form and is parsed; a malformed cookie value throws, is logged at the
                    // catch below, and the field is returned.
                    if (context.Session != null && context.Session[LAST_MESSAGE_IDENTIFIER_KEY] != null)
                        return (Guid)context.Session[LAST_MESSAGE_IDENTIFIER_KEY];

                    if (context.Request != null && context.Request.Cookies[LAST_MESSAGE_IDENTIFIER_KEY] != null)
                        return new Guid(context.Request.Cookies[LAST_MESSAGE_IDENTIFIER_KEY].Value);
                }
            } catch (Exception ex) {
                Logger.Warn(this, "Error getting last message identifier: {0}", ex.Message);
            }

            // Reached when there is no context, when the session and cookie both lack the key, or
            // when reading failed. Inside a web request this is usually Guid.Empty, because
            // SetLast writes the field only when there is no context.
            return _lastMessageIdentifier;
        }

        public void ClearLast() {
            HttpContext context = HttpContext.Current;
            if (context != null) {
                if (context.Session != null)
                    context.Session.Remove(LAST_MESSAGE_IDENTIFIER_KEY);

                if (context.Request.Cookies[LAST_MESSAGE_IDENTIFIER_KEY] != null) {
                    HttpCookie cookie = context.Request.Cookies[LAST_MESSAGE_IDENTIFIER_KEY];
                    if (cookie != null) {
                        // Re-adding the cookie to the response with an expiry one day in the past
                        // makes the client discard it.
                        cookie.Expires = DateTime.Now.AddDays(-1);
                        context.Response.Cookies.Add(cookie);
                    }
                }
            }

            // The field is reset in every case, with or without a context.
            _lastMessageIdentifier = Guid.Empty;
        }
        
        internal void SetLast(Guid messageIdentifier) {
            HttpContext context = HttpContext.Current;
            if (context != null) {
                if (context.Session != null)
                    context.Session[LAST_MESSAGE_IDENTIFIER_KEY] = messageIdentifier;

                try {
                    HttpCookie cookie = new HttpCookie(LAST_MESSAGE_IDENTIFIER_KEY);
                    cookie.HttpOnly = true;
                    cookie.Value = messageIdentifier.ToString();
                    context.Response.Cookies.Add(cookie);
                } catch (Exception ex) {
                    Logger.Warn(this, "Error setting message identifier cookie: {0}", ex.Message);
                }
            } else {
                // With a context the field is left untouched, so a value stored earlier outside a
                // request can still be returned by GetLast as a last fallback.
                _lastMessageIdentifier = messageIdentifier;
            }
        }
    }
}
