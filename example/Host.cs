using System;
using System.IO;
using System.Web;
using System.Web.SessionState;

// The host's part, done as the web app that hosts domain.client would: under Mono, HttpCookie and
// web.config need an AppDomain that looks like a hosted web app, and each job runs in a request.
public static class Host
{
    public static HttpContext NewRequest()
    {
        var domain = AppDomain.CurrentDomain;
        domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        domain.SetData(".appVPath", "/");
        domain.SetData(".appPath", Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath));
        var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString(),
            new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = context;
        return context;
    }
}
