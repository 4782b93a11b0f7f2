/*
 * Tests the appToken cookie that Utils.SetValueOfCookieBase writes, and ClientResponse.add_error.
 * The cookie is read back with GetObjBase64Reverse, which undoes its reversed base64 JSON.
 * SetField passes one request's cookie into the next, as a browser would, so the fields can be
 * seen building up across requests.
 */
using System;
using System.Web;
using domain.client;
using domain.client.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CookieTests
{
    private static System.Collections.Generic.Dictionary<string, object> AppToken(HttpContext context)
    {
        return @global.helper.Utils.GetObjBase64Reverse(context.Response.Cookies["appToken"].Value);
    }

    private static HttpContext SetField(HttpContext previous, string field, string value)
    {
        var context = Host.NewRequest();
        // The previous response's cookie becomes this request's incoming cookie, so
        // SetValueOfCookieBase starts from its fields.
        if (previous != null) { context.Request.Cookies.Add(new HttpCookie("appToken", previous.Response.Cookies["appToken"].Value)); }
        Utils.SetValueOfCookieBase(field, value);
        return context;
    }

    [Fact]
    public void SetValueOfCookieBase_AddsTheCookieWithoutOne_AndSetsItKeepingTheOtherFields()
    {
        var first = SetField(null, "empresa", "01");
        Assert.Equal("01", Assert.Single(AppToken(first)).Value);
        var second = SetField(first, "usuario", "ana");
        // Setting empresa again replaces its value, so the cookie still holds two fields.
        var third = SetField(second, "empresa", "02");
        var data = AppToken(third);
        Assert.Equal(2, data.Count);
        Assert.Equal("02", data["empresa"]);
        Assert.Equal("ana", data["usuario"]);
    }

    [Fact]
    public void SetValueOfCookieBase_WritesTheSessionValuesButThePassword()
    {
        var context = Host.NewRequest();
        context.Session["SESSION_ID"] = "ana";
        context.Session["SESSION_MACHINE_ID"] = "pc1";
        context.Session["SESSION_PWD"] = "clave";
        // The session holds three entries but the cookie only two, since SESSION_PWD is left out.
        Utils.SetValueOfCookieBase();
        var data = AppToken(context);
        Assert.Equal(2, data.Count);
        Assert.Equal("ana", data["SESSION_ID"]);
        Assert.Equal("pc1", data["SESSION_MACHINE_ID"]);
    }

    [Fact]
    public void AddError_AddsAnError_AndNoneWhenAFieldIsEmpty()
    {
        var response = new ClientResponse();
        response.add_error("DB", "CL", "falla", 7);
        // An empty origin here, or the empty message below with the other fields at their
        // defaults, adds no error, so only the first call counts.
        response.add_error("DB", "", "falla");
        response.add_error(_message: "");
        var error = Assert.Single(response.errors);
        Assert.Equal(new[] { "DB", "CL", "falla" }, new[] { error.type, error.origin, error.message });
        Assert.Equal(7, error.number);
    }
}
