// Stand-in for the third-party captcha control Vincent.AutoAuthCode.AuthCode, which can't be had.
// It makes up a new code for each form it renders, keeps it in the session and renders an input
// box; IsMatch is true only when the posted input equals that code. Being a stand-in, it shows
// the code as plain text, so that a person and a test can read it.
using System;
using System.Web.UI;

namespace Vincent.AutoAuthCode
{
    public class AuthCode : Control
    {
        string SessionKey { get { return "AuthCode:" + UniqueID; } }

        public bool IsMatch
        {
            get
            {
                string code = Page.Session[SessionKey] as string;
                return code != null && Page.Request.Form[UniqueID] == code;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string code = new Random().Next(1000, 10000).ToString();
            Page.Session[SessionKey] = code;
            writer.Write("<input type=\"text\" name=\"" + UniqueID + "\" id=\"" + ClientID + "\" size=\"6\" />");
            writer.Write(" <span id=\"" + ClientID + "_code\">" + code + "</span>");
        }
    }
}
