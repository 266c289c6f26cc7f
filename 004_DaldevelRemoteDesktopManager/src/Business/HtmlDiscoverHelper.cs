/*
 * Finds the user-name field, password field, submit control and enclosing form of a login page in
 * a WebKit frame, so stored credentials can be filled in. Discover scans the whole DOM once for
 * candidate inputs and submit controls. It then refines the field choice with ExtractInputs and
 * the password-relative helpers, which take the input just before the first password as the user
 * name. Controls are reported by id, or by name when they have no id. When a frame yields nothing,
 * its child frames are searched in turn, and the caller's BatchActionResult gets the final status
 * and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using WebKit;
using HtmlDiscoverResult = Daldevel.RemoteDesktopManager.Services.HtmlDiscoverResult;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDiscoverHelper
    {
        /// <summary>
        /// Discovered is true only when a user-name or password field was found; batchActionResult
        /// is set to Success or Error with a message in every case, and a new one is created when
        /// none is passed.
        /// </summary>
        public static HtmlDiscoverResult Discover(WebFrame webFrame, Connection connection, BatchActionResult batchActionResult = null, bool checkUserNameAsEmail = true)
        {
            DomDocument htmlDocument = webFrame.DomDocument;
            HtmlDiscoverResult htmlDiscoverResult = new HtmlDiscoverResult();
            htmlDiscoverResult.Discovered = false;

            if (batchActionResult == null)
            {
                batchActionResult = new BatchActionResult();
            }

            if (String.IsNullOrEmpty(connection.WebBrowserUrl))
            {
                batchActionResult.Status = BatchActionResultStatus.Error;
                batchActionResult.Message = MsgResources.EmptyWebBrowserURL;
                return htmlDiscoverResult;
            }

            // A document whose domain is empty or can't be read counts as not loaded.
            if (htmlDocument == null || String.IsNullOrEmpty(GetDomain(htmlDocument)))
            {
                batchActionResult.Status = BatchActionResultStatus.Error;
                batchActionResult.Message = MsgResources.CouldNotLoadTheHTMLDocument;
                return htmlDiscoverResult;
            }

            // Fallback submit control, used when the page yields none.
            var submitControlIdDefault = connection.Web.SubmitControlId;

            var submitControlIds = new List<string>();

            DomHtmlElement userNameHtmlElement = null;
            DomHtmlElement passwordHtmlElement = null;

            // First pass over every element: the first text input becomes the user name, an email
            // input replaces it whenever checkUserNameAsEmail is set (so the last email wins), and
            // the last password input wins.
            foreach (var htmlElement in htmlDocument.All<DomHtmlElement>())
            {
                // An exception while reading one element is swallowed and skips only that element.
                try
                {
                    if (string.Compare(htmlElement.LocalName, "input", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Hidden inputs are dropped before the type checks, so they never become a
                        // field or submit candidate.
                        if (string.Compare(htmlElement.Type(), "hidden", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            continue;
                        }

                        var type = htmlElement.Type();
                        if (type == "text" && userNameHtmlElement == null)
                        {
                            userNameHtmlElement = htmlElement;
                        }
                        else if (type == "email" && checkUserNameAsEmail)
                        {
                            userNameHtmlElement = htmlElement;
                        }
                        else if (type == "password")
                        {
                            passwordHtmlElement = htmlElement;
                        }
                        else if (type == "submit")
                        {
                            var id = GetHtmlControlId(htmlElement);
                            if (!String.IsNullOrEmpty(id))
                            {
                                submitControlIds.Add(id);
                            }
                        }
                    }
                    else if (string.Compare(htmlElement.LocalName, "button", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (htmlElement.Type() == "submit")
                        {
                            var id = GetHtmlControlId(htmlElement);
                            if (!String.IsNullOrEmpty(id))
                            {
                                submitControlIds.Add(id);
                            }
                        }
                    }
                    else if (string.Compare(htmlElement.LocalName, "a", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Links whose href calls WebForm_DoPostBackWithOptions, matched
                        // case-insensitively, count as submit controls too.
                        if (htmlElement.GetAttribute("href").ToUpper()
                                .Contains("javascript:WebForm_DoPostBackWithOptions".ToUpper()) == true)
                        {
                            var id = GetHtmlControlId(htmlElement);
                            if (!String.IsNullOrEmpty(id))
                            {
                                submitControlIds.Add(id);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // All submit ids are reported in document order; the first is chosen, or the
            // connection's stored default when there are none.
            htmlDiscoverResult.SubmitControlIds = submitControlIds.ToArray();

            if (submitControlIds.Count == 0)
            {
                htmlDiscoverResult.SubmitControlId = submitControlIdDefault;
            }

            if (submitControlIds.Count > 0)
            {
                htmlDiscoverResult.SubmitControlId = submitControlIds[0];
            }

            // Second pass over the body only; a field found just before the first password
            // replaces the first-pass user name, and the first password replaces the last one
            // found above.
            var inputs = ExtractInputs(webFrame.DomDocument, checkUserNameAsEmail);
            var user = GetUserTextBox(inputs);
            var pwd = GetPasswordTextBox(inputs);

            if (user != null)
                userNameHtmlElement = user;
            if (pwd != null)
                passwordHtmlElement = pwd;


            if (userNameHtmlElement != null)
            {
                htmlDiscoverResult.UserNameControlId = GetHtmlControlId(userNameHtmlElement);
            }

            if (passwordHtmlElement != null)
            {
                htmlDiscoverResult.PasswordControlId = GetHtmlControlId(passwordHtmlElement);
            }

            // Walks up from the user-name field, or from the password field when there is none, to
            // the nearest form ancestor; FormId stays unset when there is no form or a parent is
            // not an HTML element.
            var form = userNameHtmlElement ?? passwordHtmlElement;
            while (form != null)
            {
                if (string.Compare(form.LocalName, "form", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    htmlDiscoverResult.FormId = GetHtmlControlId(form);
                    break;
                }

                form = form.ParentElement as DomHtmlElement;
            }

            if (userNameHtmlElement != null || passwordHtmlElement != null)
            {
                batchActionResult.Status = BatchActionResultStatus.Success;
                batchActionResult.Message = string.Empty;
                htmlDiscoverResult.Discovered = true;
                return htmlDiscoverResult;
            }
            else if (webFrame != null)
            {
                //Search the Child Frames that are not in the Dom
                if (webFrame.ChildFrames != null)
                {
                    // Child frames are tried in order with the same batchActionResult, and the
                    // first one that discovers fields is returned; a frame that throws is skipped.
                    // When all fail, the result returned is the last child's.
                    foreach (var childFrame in webFrame.ChildFrames)
                    {
                        try
                        {
                            htmlDiscoverResult = Discover(childFrame, connection, batchActionResult, checkUserNameAsEmail);
                            if (htmlDiscoverResult.Discovered)
                            {
                                return htmlDiscoverResult;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Reached when neither field was found here or in any child frame.
            batchActionResult.Status = BatchActionResultStatus.Error;
            batchActionResult.Message = MsgResources.CouldNotFindTheControls;
            return htmlDiscoverResult;
        }

        /// <summary>
        /// Returns the body's text and password inputs, plus email inputs when emailAsUserName is
        /// set, in document order; the array is empty when there is no document or body.
        /// </summary>
        public static DomHtmlElement[] ExtractInputs(DomDocument document, bool emailAsUserName = false)
        {
            if (document == null || document.Body == null)
            {
                return new DomHtmlElement[0];
            }

            var list = new List<DomHtmlElement>();

            foreach (var htmlElement in document.Body.All<DomHtmlElement>().ToArray())
            {
                if (string.Compare(htmlElement.LocalName, "input", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    var type = htmlElement.Type();
                    if (type == "text")
                    {
                        list.Add(htmlElement);
                    }
                    else if (type == "password")
                    {
                        list.Add(htmlElement);
                    }
                    else if (type == "email" && emailAsUserName)
                    {
                        list.Add(htmlElement);
                    }
                }
            }

            return list.ToArray();
        }

        public static DomHtmlElement GetPasswordTextBox(DomHtmlElement[] inputs)
        {
            int passwordIndex = GetPasswordTextBoxIndex(inputs);

            if (passwordIndex < 0)
            {
                return null;
            }

            return inputs[passwordIndex];
        }

        /// <summary>
        /// Index of the first password input, or -1 when there is none.
        /// </summary>
        public static int GetPasswordTextBoxIndex(DomHtmlElement[] inputs)
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i].Type() == "password")
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the input right before the first password: [text, password] gives the text
        /// input, while [password, text] or no password gives null.
        /// </summary>
        public static DomHtmlElement GetUserTextBox(DomHtmlElement[] inputs)
        {
            int passwordIndex = GetPasswordTextBoxIndex(inputs);

            if (passwordIndex < 1)
            {
                return null;
            }

            return inputs[passwordIndex - 1];
        }

        /// <summary>
        /// Returns an empty string for a null document or when reading Domain throws.
        /// </summary>
        static private string GetDomain(DomDocument htmlDocument)
        {
            if (htmlDocument == null)
            {
                return String.Empty;
            }

            try
            {
                return htmlDocument.Domain;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Uses id when it is non-empty, otherwise name, which may itself be empty or null; a null
        /// element gives an empty string.
        /// </summary>
        static private string GetHtmlControlId(DomHtmlElement htmlElement)
        {
            if (htmlElement == null)
            {
                return String.Empty;
            }
            if (String.IsNullOrEmpty(htmlElement.GetAttribute("id")))
            {
                return htmlElement.GetAttribute("name");
            }
            else
            {
                return htmlElement.GetAttribute("id");
            }
        }
    }
}
