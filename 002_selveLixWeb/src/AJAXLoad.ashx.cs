/*
 * Serves a generic HTTP handler that answers three commands read from the request's cmd parameter.
 * With cmd=core it returns a browser script that embeds iframes pointing back at this handler with
 * cmd=frame, and resizes those iframes when a frame posts a message. With cmd=frame it builds a
 * full page in memory around the controls for the given wpid, runs it with Server.Execute and
 * writes the rendered HTML. cmd=control renders the same controls without the page wrapper, styles
 * or form. Any other cmd gives an empty text/html response.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.IO;
using dalroTo;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;



namespace dalroTo
{
    public class AJAXLoad : IHttpHandler
    {
        /// <summary>
        /// Marker comments placed in the frame output: StartRender1 and EndRender1 enclose the
        /// CssLink control, StartRender2 is emitted as a script block, and EndRender2 matches the
        /// text that ends a rendered frame page.
        /// </summary>
        const string StartRender1 = "<!-- ******** START RENDER CONTROL 1 ************ -->";
        const string EndRender1 = "<!-- ******** END RENDER CONTROL 1 ************ -->";
        const string StartRender2 = "<!-- ******** START RENDER CONTROL 2 ************ -->";
        const string EndRender2 = "</form></body></html>";


        public void ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;

            response.ContentType = "text/html";



            var cache = context.Response.Cache;
            // The output is built per request from the query parameters, so client and proxy
            // caching is switched off.
            cache.SetCacheability(HttpCacheability.NoCache);



            // Request.Params searches query string, form, cookies and server variables; a missing
            // cmd comes back null and matches no branch.
            var cmd = context.Request.Params["cmd"];

            var wpid = context.Request.Params["wpid"];
            var frameid = context.Request.Params["frameid"];

            if (cmd == "core")
            {
                // The script defines the global mrnavembed only once per window. createFrame gives
                // the iframe the id 'b' plus the placeholder id and passes that id back as
                // frameid, so placeid 'nav1' yields frameid 'bnav1'. onMessage expects data shaped
                // 'frameid;height;width': 'bnav1;300;200' makes that frame 300px high and 200px
                // wide. addEventListener is used where present, attachEvent otherwise.
                var script = "\r\n" +
                             "\r\n" +
                             "if (!window.mrnavembed)\r\n" +
                             "{\r\n" +
                             "    mrnavembed = {\r\n" +
                             "        createFrame: function(param) {\r\n" +
                             "            frameid = 'b'+param.placeid;\r\n" +
                             "            ifrm = document.createElement('iframe');\r\n" +
                             "            ifrm.setAttribute('id', frameid);\r\n" +
                             "            ifrm.setAttribute('src', param.frameurl+'?cmd=frame&wpid='+param.wpid+'&frameid='+frameid);\r\n" +
                             "            ifrm.setAttribute('frameBorder', '0');\r\n" +
                             "            ifrm.setAttribute('scrolling', 'no');\r\n" +
                             "            ifrm.style.width = param.width;\r\n" +
                             "            ifrm.style.height = param.height;\r\n" +
                             "            document.getElementById(param.placeid).appendChild(ifrm);\r\n" +
                             "        },\r\n" +
                             "        onMessage: function(event) {\r\n" +

                             "            sep = event.data.indexOf(';');\r\n" +
                             "            sep2 = event.data.indexOf(';',sep+1);\r\n" +
                             "            frameid = event.data.substring(0,sep);\r\n" +
                             "            height = event.data.substring(sep+1,sep2);\r\n" +
                             "            width = event.data.substring(sep2+1);\r\n" +
                             "            oFrame = document.getElementById(frameid);\r\n" +
                             "            oFrame.style.height = height+'px';\r\n" +
                             "            oFrame.style.width = width+'px';\r\n" +

                             "            //newdiv = document.createElement('div');\r\n" +
                             "            //newtext = document.createTextNode(height + ' | ' + width);\r\n" +
                             "            //newdiv.appendChild(newtext);\r\n" +
                             "            //document.getElementById('messagediv').appendChild(newdiv);\r\n" +
                             "        }\r\n" +
                             "    };\r\n" +
                             "    if (window.addEventListener) {\r\n" +
                             "        window.addEventListener ('message', mrnavembed.onMessage, false);\r\n" +
                             "    }\r\n" +
                             "    else {\r\n" +
                             "        if (window.attachEvent) {\r\n" +
                             "            window.attachEvent('onmessage', mrnavembed.onMessage);\r\n" +
                             "        }\r\n" +
                             "    }\r\n" +

                             "}\r\n" +
                             "\r\n" +
                             "\r\n";


                context.Response.Write(script);
            }
            else if (cmd == "frame")
            {
                // Controls are added in render order: the document's opening tags, the CssLink
                // between the first pair of markers, then the form, then the closing tags.
                var MyPage = new System.Web.UI.Page();
                MyPage.EnableViewState = true;
                MyPage.Controls.Add(new LiteralControl("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\"><html><body>"));
                MyPage.Controls.Add(new LiteralControl(StartRender1));
                MyPage.Controls.Add(new CssLink());
                MyPage.Controls.Add(new LiteralControl(EndRender1));


                //Wir brauchen den zusätzlichen STARTRENDERBLOCK für dieses Control bzw. der Page
                MyPage.ClientScript.RegisterClientScriptBlock(GetType(), "STARTRENDER", StartRender2, false);


                // Gives the page script the frame id as a JavaScript variable;
                // JavaScriptStringEncode escapes quotes and backslashes so they stay inside the
                // string literal. Registered blocks render in registration order, after the
                // StartRender2 marker.
                MyPage.ClientScript.RegisterClientScriptBlock(GetType(), "frameid", "var frameid = '" + HttpUtility.JavaScriptStringEncode(frameid) + "';", true);
                var MyHtmlForm = new System.Web.UI.HtmlControls.HtmlForm();

                MyHtmlForm.EnableViewState = true;
                MyPage.Controls.Add(MyHtmlForm);
                // The ScriptManager is placed inside the server form, ahead of the generated
                // controls, because ASP.NET requires it to be in a form.
                MyHtmlForm.Controls.Add(new ScriptManager());
                // Creates the controls for wpid inside the form, passing the site root from
                // GetRootURL.
                ChildControlsCreater.CreateControlsNOUPDATEPANEL(MyPage, GetRootURL(), MyHtmlForm.Controls, wpid, true);

                MyPage.Controls.Add(new LiteralControl("</body></html>"));



                StringWriter sWriter = new StringWriter();
                // Server.Execute runs the in-memory page's full lifecycle inside the current
                // request and captures its HTML in the writer instead of the response; false
                // leaves the query string and form collections out of the executed page.
                HttpContext.Current.Server.Execute(MyPage, sWriter, false);
                var res = sWriter.ToString();


                context.Response.Write(res);
            }
            else if (cmd == "control")
            {
                //no script and CssLink

                System.Web.UI.Page MyControlPage = new System.Web.UI.Page();
                MyControlPage.EnableViewState = true;
                // Controls go straight into the page's collection, with no form or ScriptManager,
                // so only their own markup is returned.
                ChildControlsCreater.CreateControlsNOUPDATEPANEL(MyControlPage, GetRootURL(), MyControlPage.Controls, wpid, true);
                StringWriter sWriter = new StringWriter();
                HttpContext.Current.Server.Execute(MyControlPage, sWriter, false);


                var res = sWriter.ToString();
                context.Response.Write(res);



            }

        }

        /// <summary>
        /// Returns the text between the first occurrence of startStr and the first occurrence of
        /// endStr: 'a[x]b' with '[' and ']' gives start 2, length 1 and the result 'x'.
        /// </summary>
        private String StringRange(string fullStr, string startStr, string endStr)
        {
            var start = fullStr.IndexOf(startStr) + startStr.Length;

            var len = fullStr.IndexOf(endStr) - start;

            return fullStr.Substring(start, len);


        }

        private string GetRootURL()
        {
            var url = HttpContext.Current.Request.Url.AbsoluteUri;
            // For an https address the scheme ends at index 7, so searching from 9 finds the slash
            // after the host. The result is scheme, host and any port, with no path.
            var index = url.IndexOf("/", 9);
            var result = url.Substring(0, index);
            return result;
        }


        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }


    }
}
