/*
 * Drives the login page with a Browser against the shared site fixture. The first test checks
 * three things: the landing page shows the system text stored in the database, it is served as
 * UTF-8, and an admin login reaches the main frame's welcome. The second test posts refused logins
 * and the cancel button, then reads the alert or form fields each one leaves.
 */
using System.Collections.Generic;
using Xunit;

[Collection("site")]
public class LoginTests
{
    [Fact]
    public void AdminLogsInAndLandsOnTheMainFrame()
    {
        var page = new Browser();
        Assert.Contains((string)Site.Scalar("select content from t_system_info"), page.Get("default.aspx"));
        Assert.Equal("utf-8", page.Response.Content.Headers.ContentType.CharSet);
        var b = Browser.Login();
        Assert.Contains("欢迎您，管理员!", b.Get("html/menu_data.aspx?method=getuser"));
    }

    [Fact]
    public void LoginRefusals()
    {
        var b = new Browser();
        b.Get("default.aspx");
        // Each post reads the captcha from the page the previous response returned, so the code
        // matches the form being posted.
        b.Post("btn_ok", new() { ["tb_user"] = "admin", ["tb_password"] = "wrong", ["AuthCode1"] = b.Captcha() });
        Assert.Equal("用户名或密码输入错误，请重输入!", b.Alert());
        b.Post("btn_ok", new() { ["tb_user"] = "", ["tb_password"] = "admin", ["AuthCode1"] = b.Captcha() });
        Assert.Equal("请输入用户名!", b.Alert());
        b.Post("btn_ok", new() { ["tb_user"] = "admin", ["tb_password"] = "admin", ["AuthCode1"] = "x" + b.Captcha() });
        // A right password with a wrong code shows no alert and stays on the login page, which is
        // why Login, expecting the main frame, isn't used here.
        Assert.EndsWith("default.aspx", b.Url.AbsolutePath);
        // A wrong code answers the same whether the password is right or not.
        b.Post("btn_ok", new() { ["tb_user"] = "admin", ["tb_password"] = "wrong", ["AuthCode1"] = "x" + b.Captcha() });
        Assert.Equal("", b.Alert());
        b.Post("btn_cancel", new() { ["tb_user"] = "admin", ["tb_password"] = "admin" });
        Assert.Equal("", b.Fields()["tb_user"]);
        Assert.Equal("", b.Fields()["tb_password"]);
    }
}
