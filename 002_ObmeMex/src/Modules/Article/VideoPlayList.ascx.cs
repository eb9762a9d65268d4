/*
 * Builds a Brightcove video playlist. OnLoad parses the VideoPLayListVideoList setting as a JSON
 * array of VideoPlayListVideo. It then renders a container into VideoPlayListLtl holding a player
 * video element, a list of clickable items and the player script tag. Each list item carries its
 * Brightcove id, a thumbnail and a name. OnPreRender separately registers a page script that
 * builds VP.VideoPlayList with the module instance id and the autoplay settings, then calls
 * Initialize; this ties the client code to the player element by the shared instance id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI.Articles;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Article
{
    public class VideoPlayList : ModuleBase
    {
        private bool _isEmpty;
        /// <summary>
        /// Each li carries video.Id under this attribute name.
        /// </summary>
        private const string BrightCoveDataAttribute = "data-brightcove-id";

        protected Literal VideoPlayListLtl;

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var videoPlayListVideoList = GetSetting("VideoPLayListVideoList");
            // The JSON is only parsed when the setting has text; an empty or missing setting marks
            // the module empty.
            if (!string.IsNullOrEmpty(videoPlayListVideoList))
            {
                // DeserializeObject returns null for the JSON literal null, and ?? turns that into
                // an empty list; malformed JSON throws from JsonConvert.
                var videoList =
                    JsonConvert.DeserializeObject<List<VideoPlayListVideo>>(videoPlayListVideoList) ??
                    new List<VideoPlayListVideo>();
                RenderModule(videoList);
            }
            else
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// Runs after OnLoad and registers the script without checking IsEmpty.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RenderHeaderScripts();
        }

        private void RenderModule(List<VideoPlayListVideo> videoList)
        {
            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlTextWriter = new HtmlTextWriter(stringWriter))
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-module-container");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    // The call order sets the document order: player first, then the list, then
                    // the player script.
                    RenderVideoPlayer(htmlTextWriter);
                    RenderVideoList(htmlTextWriter, videoList);
                    RenderScripts(htmlTextWriter);
                    htmlTextWriter.RenderEndTag();
                    VideoPlayListLtl.Text = stringWriter.ToString();
                }
            }
        }

        private void RenderScripts(HtmlTextWriter htmlTextWriter)
        {
            // For example, account 123 and player abc give
            // //players.brightcove.net/123/abc_default/index.min.js; the protocol-relative URL
            // follows the page's scheme.
            var scriptUrl = "//players.brightcove.net/" + Configuration.BrightcoveAccountId + "/" +
                            GetSetting("VideoPLayListPlayerId") + "_default/index.min.js";
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Src, scriptUrl);
            // With a null value the attribute is written as a bare defer, so the script runs after
            // the document is parsed.
            htmlTextWriter.AddAttribute("defer", null);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Script);
            htmlTextWriter.RenderEndTag();
        }

        private void RenderHeaderScripts()
        {
            // Lowercased because it is inserted unquoted into the script, so a setting of True
            // becomes the literal true.
            var autoPlayEnabled = GetSetting("VideoPLayListEnableAutoPlay").ToLower();
            // Each instance gets its own key; for example, instance 42 gives VideoPlayList42.
            var videoPlayListJsId = string.Concat("VideoPlayList", ModuleInstanceId.ToString());
            // With instance 42, autoplay true, timeout 5 and text Next, this yields var
            // vp_videoPlayList = new
            // VP.VideoPlayList("42",true,5,"Next");vp_videoPlayList.Initialize(); the id and text
            // are quoted, while autoplay and timeout are not.
            var videoPlayListJs = string.Concat("var vp_videoPlayList = new VP.VideoPlayList(\"", ModuleInstanceId.ToString(),
                "\",", autoPlayEnabled, ",", GetSetting("VideoPLayListAutoPlayTimeout"),
                ",\"", GetSetting("VideoPLayListAutoPlayText"),
                "\");vp_videoPlayList.Initialize();");
            SiteContext.Current.PageScripts.Add(videoPlayListJsId, videoPlayListJs);
        }

        private void RenderVideoPlayer(HtmlTextWriter htmlTextWriter)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-video-container");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-js");
            // Uses the same instance id that RenderHeaderScripts passes to VP.VideoPlayList; for
            // example, instance 42 gives videoPlayer_42.
            htmlTextWriter.AddAttribute("id", string.Format("videoPlayer_{0}", ModuleInstanceId));
            // No video is chosen at render time; the attribute is written empty.
            htmlTextWriter.AddAttribute("data-video-id", "");
            htmlTextWriter.AddAttribute("data-account", Configuration.BrightcoveAccountId);
            htmlTextWriter.AddAttribute("data-player", GetSetting("VideoPLayListPlayerId"));
            htmlTextWriter.AddAttribute("data-embed", "default");
            htmlTextWriter.AddAttribute("data-application-id", "");
            htmlTextWriter.AddAttribute("controls", "");
            // The string overload writes a literal video tag, and the queued attributes attach to
            // it.
            htmlTextWriter.RenderBeginTag("video");
            htmlTextWriter.RenderEndTag();

            // Closes the video-playlist-video-container div.
            htmlTextWriter.RenderEndTag();
        }

        private void RenderVideoList(HtmlTextWriter htmlTextWriter, List<VideoPlayListVideo> videoList)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list-container");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            // An empty list still renders the container with an empty ul.
            foreach (var video in videoList)
            {
                RenderVideoListItem(htmlTextWriter, video);
            }
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
        }

        private void RenderVideoListItem(HtmlTextWriter htmlTextWriter, VideoPlayListVideo video)
        {
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list-item");
            htmlTextWriter.AddAttribute(BrightCoveDataAttribute, video.Id);
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list-item-container");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list-item-link");
            // javascript:void(0) keeps a click on the item from navigating away.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:void(0)");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list-item-thumbnail");
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Src, GetThumbnailUrl(video.Image));
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Img);
            htmlTextWriter.RenderEndTag();

            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list-item-description");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "video-playlist-list-item-description");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.H3);
            htmlTextWriter.Write(video.Name);
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();

            // These closing calls end the a, the inner div and the li, in reverse order of
            // opening.
            htmlTextWriter.RenderEndTag();
            
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
        }

        private string GetThumbnailUrl(string thumbnailFileName)
        {
            // The file name is appended with no separator, so the media path must already end
            // where the name begins; for example, a path /media/source/ plus clip.jpg gives
            // /media/source/clip.jpg. A new MediaService is created on each call, which means once
            // per list item.
            return ServiceFactory.CreateService<MediaService>().GetContentTypeMediaPath(SiteContext.Current.Site, ContentType.Source) + thumbnailFileName;
        }
    }
}
