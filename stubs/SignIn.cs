// Stand-in for the back office's sign-in page, which is not part of this project:
// signs in, for the session, the user named by LoginUserId=ID in any request's query string.
// It checks no password and grants no right: the page's own CheckUserMenu still decides.
using System;
using System.Web;

namespace Stubs
{
    public class SignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.PostAcquireRequestState += delegate(object sender, EventArgs e)
            {
                HttpContext context = application.Context;
                string userId = context.Request.QueryString["LoginUserId"];
                if (userId != null && context.Session != null)
                {
                    context.Session["LoginUserId"] = userId;
                }
            };
        }
        public void Dispose()
        {
        }
    }
}
