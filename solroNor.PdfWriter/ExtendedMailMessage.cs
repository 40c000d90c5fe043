/*
 * Rewrites the file references in HTML (IMG src, BODY and TABLE background, LINK href), either
 * into absolute paths or into cid: references. For cid: references it attaches the local files to
 * the message. MakePathsAbsolute and EmbedFiles share the same steps: they neutralise HTML
 * comments, scan with one regex, and splice each replacement into the string while carrying an
 * offset. EmbedFiles reads Body and numbers its CIDs from the instance counter cidCnt, so a second
 * call continues the numbering.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.IO;

namespace solroNor.PdfWriter
{
    public class ExtendedMailMessage : MailMessage
    {
        /// <summary>
        /// Pairs a generated content id with the file path it replaces; EmbedFiles keys these by
        /// path so each file gets one id.
        /// </summary>
        public struct Cid
        {	// content id for embedded images
            public string CidValue;
            public string FileName;
            public bool Embedded;
        }

        /// <summary>
        /// Per-message counter; pre-incremented in EmbedFiles, so the first id is "1".
        /// </summary>
        private int cidCnt;
        public string _Content;

        public static string MakePathsAbsolute(string html, string baseUrl)
        {
            int deltaIndex = 0;

            Dictionary<string, Cid> embeddedAttachments = new Dictionary<string, Cid>();
            // Commented-out markup is replaced first so that references inside it are never
            // rewritten.
            Regex rComment = new Regex("\\<![ \\r\\n\\t]*(--(?:[^\\-]|(\\r)|(\\n)|(-[^\\-]))*--[ \\r\\n\\t]*)\\>");
            html = rComment.Replace(html, "<!-- comment removed -->");
            // The value lands in group "file" in double-quoted, single-quoted or bare form, and
            // the last group consumes the rest of the tag.
            string pattern = "(?i:(<\\s*IMG[^>]*SRC\\s*=\\s*)|(<\\s*BODY[^>]*BACKGROUND\\s*=\\s*)|(<\\s*TABLE[^>]*BACKGROUND\\s*=\\s*)|(<\\s*LINK[^>]*HREF\\s*=\\s*))(?<file>(([\\\"])([^\\\"]*)[\\\"])|((['])([^']*)['])|([^\\s>]+))([^>]*>)";
            Regex rImg = new Regex(pattern);
            foreach (Match m in rImg.Matches(html))
            {
                // make image path full
                string imgFile = m.Groups["file"].Value;
                imgFile = imgFile.Replace("\"", ""); // remove quotation marks that surround src attribute
                imgFile = Uri.UnescapeDataString(imgFile); // turn "%20" to spaces, etc
                if (!imgFile.StartsWith("cid:"))
                {	// cid: means image file is within archive
                    // Skipping the first two characters lets a drive letter such as "C:" pass,
                    // while a scheme colon such as "http:" marks the path as already complete.
                    if (!imgFile.Substring(2).Contains(":"))
                    {
                        // not a full path on remote host
                        imgFile = ResolvePath(imgFile, baseUrl);
                        Group g = m.Groups["file"];
                        // Match indices refer to the unmodified string, so deltaIndex shifts them
                        // by the growth from earlier replacements.
                        html = html.Substring(0, g.Index + deltaIndex) + "\"" + imgFile + "\"" + html.Substring(g.Index + deltaIndex + g.Length);
                        // The new text is the path plus two quotes; e.g. a 7-character "a.gif"
                        // becoming "C:\d\a.gif" (12 with quotes) adds 5.
                        deltaIndex = deltaIndex - (g.Length) + imgFile.Length + 2;
                    }
                }
            }
            return html;
        }

        public ExtendedMailMessage() : base()
        {
        }

        ///<summary>
        ///  Replace file references with CIDs and embed them
        ///</summary>
        public void EmbedFiles()
        {
            // Works on a copy; Body itself is left as it is and the rewritten HTML goes only into
            // the new alternate view.
            string body = Body;
            int deltaIndex = 0;

            Dictionary<string, Cid> embeddedAttachments = new Dictionary<string, Cid>();
            Regex rComment = new Regex("\\<![ \\r\\n\\t]*(--(?:[^\\-]|(\\r)|(\\n)|(-[^\\-]))*--[ \\r\\n\\t]*)\\>");
            body = rComment.Replace(body, "<!-- comment removed -->");
            string pattern = "(?i:(<\\s*IMG[^>]*SRC\\s*=\\s*)|(<\\s*BODY[^>]*BACKGROUND\\s*=\\s*)|(<\\s*TABLE[^>]*BACKGROUND\\s*=\\s*)|(<\\s*LINK[^>]*HREF\\s*=\\s*))(?<file>(([\\\"])([^\\\"]*)[\\\"])|((['])([^']*)['])|([^\\s>]+))([^>]*>)";
            Regex rImg = new Regex(pattern);
            foreach (Match m in rImg.Matches(body))
            {
                // make image path full
                string imgFile = m.Groups["file"].Value;
                imgFile = imgFile.Replace("\"", "");

                // remove surrounding single quotes, as in: <BODY background='curves_bg.gif'>
                if (imgFile.StartsWith("'") && imgFile.EndsWith("'") && imgFile.Length >= 2)
                {
                    imgFile = imgFile.Substring(1, imgFile.Length - 2);
                }
                imgFile = Uri.UnescapeDataString(imgFile); // turn "%20" to spaces, etc
                if (!imgFile.StartsWith("cid:"))
                {
                    // cid: means image file is already provided as a stream
                    if (!imgFile.Substring(2).Contains(":"))
                    {
                        // not a full path on remote host
                        Cid cid;
                        // A file referenced several times reuses its first id, so it is linked
                        // once.
                        if (!embeddedAttachments.ContainsKey(imgFile))
                        {
                            cid.CidValue = (++cidCnt).ToString();
                            cid.FileName = imgFile;
                            cid.Embedded = false;
                            embeddedAttachments.Add(imgFile, cid);
                        }
                        else
                        {
                            cid = embeddedAttachments[imgFile];
                        }
                        Group g = m.Groups["file"];
                        // The replacement is always double-quoted, whatever quoting the original
                        // used.
                        body = body.Substring(0, g.Index + deltaIndex) + "\"cid:" + cid.CidValue + "\"" + body.Substring(g.Index + deltaIndex + g.Length);
                        // The inserted text is "cid:" plus the id plus two quotes, i.e. id length
                        // + 6; e.g. 'x.png' (7 chars) becoming "cid:3" (7 chars) leaves the offset
                        // unchanged.
                        deltaIndex = deltaIndex - (g.Length) + (cid.CidValue.Length + 6);
                    }
                }
            }
            // embed files
            AlternateView view = AlternateView.CreateAlternateViewFromString(body, null, "text/html");
            foreach (Cid cid in embeddedAttachments.Values)
            {
                // Files that do not exist get no linked resource, though the body still refers to
                // their cid.
                if (File.Exists(cid.FileName))
                {
                    LinkedResource linkedResource = new LinkedResource(cid.FileName);
                    linkedResource.ContentId = cid.CidValue;
                    // The media type is taken from the file extension, not from the file contents.
                    linkedResource.ContentType.MediaType = ContentTypeUtility.ExtensionToContentType(Path.GetExtension(cid.FileName));
                    view.LinkedResources.Add(linkedResource);
                }
            }
            // Each call adds another HTML view to the message.
            AlternateViews.Add(view);
        }

        private static string ResolvePath(string path, string baseDirectory)
        {
            string result = path;
            // given: baseDirectory = "C:\Documents\" and path := "HTML\img.gif"
            // returns: "C:\Documents\HTML\img.gif" if it exists
            if (result.ToLower().StartsWith("file:///"))
            {
                // "file:///C:/Documents%20and%20Settings/User/images/curves.gif"
                // but must be "file://C:/Doc...
                // so we remove "//" before unescaping
                result = result.Substring(8);
            }
            else if (result.ToLower().StartsWith("file://"))
            {
                // remove slashes for UNC paths
                result = result.Substring(7);
            }
            else if ((result.Substring(1, 1) != ":") &&
                     (!result.StartsWith("\\\\")) &&
                     (!result.Substring(2).Contains(":")))
            {
                if (result.StartsWith("\\"))
                {
                    result = SiteUrl(baseDirectory) + result;
                }
                else
                {
                    // E.g. base "C:\Docs" and "img/a.gif" give "C:\Docs\img/a.gif", then
                    // "C:\Docs\img\a.gif" after the separator step.
                    result = baseDirectory + ((string.IsNullOrEmpty(baseDirectory)) ? "" : "\\") + result;
                }
            }
            // Results that contain a scheme get forward slashes, and plain file paths get
            // backslashes.
            if (result.Substring(2).Contains(":"))
            {
                // contains "://"...
                result = result.Replace("\\", "/");
            }
            else
            {
                result = result.Replace("/", "\\");
            }
            return result;
        }

        private static string SiteUrl(string url) // removes path
        {
            // The base must be an absolute URI here, or the Uri constructor throws.
            Uri uri = new Uri(url);
            return uri.GetLeftPart(UriPartial.Authority);
        }

    }
}
