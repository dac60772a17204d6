/*
 * A two-state sign that shows one of two images and swaps them each time it is activated. The
 * second image comes from the imageAlt attribute or, if that is empty, from the first name by
 * swapping an Open/Close, open/close or Active/Inactive pair. The starting state depends on
 * whether the image attribute begins with "marker".
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/SignalDetector")]
    class SignalDetector : Entity
    {
        private Image image_base;
        private Image image_alt;
        private SignalGetComponent signal;
        private bool is_activated;
        public SignalDetector(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            signal = new SignalGetComponent(data);

            // Moves the entity 8 units up and left of its map position; the images are drawn from
            // there.
            Left -= 8;
            Top -= 8;

            string path_base = data.Attr("image", "close");
            string path_alt = data.Attr("imageAlt", "");
            if (path_alt == "")
                path_alt = GetAltpathFromImage(path_base);

            // Bare names are looked up in the signal detector folder, while names that contain a
            // slash are used as full paths.
            if (!path_base.Contains("/"))
                path_base = "Evidence02/objects_portal/signal_detector/" + path_base;

            if (!path_alt.Contains("/"))
                path_alt = "Evidence02/objects_portal/signal_detector/" + path_alt;


            Add(image_base = new Image(GFX.Game[path_base]));
            Add(image_alt = new Image(GFX.Game[path_alt]));
            // Reads the raw attribute rather than the prefixed path, so only names starting with
            // marker begin active and show the alternate image.
            is_activated = data.Attr("image", "close").StartsWith("marker");

            if (is_activated)
                image_base.Visible = false;
            else
                image_alt.Visible = false;

            // The background option puts it behind nearly everything; otherwise it draws in front.
            Depth = data.Bool("background", false) ? 9999999 : -9999999;
        }

        private string GetAltpathFromImage(string filename)
        {
            // Pairs are tried in order and the first match wins; for example, doorOpen becomes
            // doorClose and lampInactive becomes lampActive. With no match, an empty string is
            // returned.
            if(filename.Contains("Open"))
            {
                return filename.Replace("Open", "Close");
            }
            else if(filename.Contains("Close"))
            {
                return filename.Replace("Close", "Open");
            }
            else if(filename.Contains("open"))
            {
                return filename.Replace("open", "close");
            }
            else if(filename.Contains("close"))
            {
                return filename.Replace("close", "open");
            }
            else if(filename.Contains("Active"))
            {
                return filename.Replace("Active", "Inactive");
            }
            else if(filename.Contains("Inactive"))
            {
                return filename.Replace("Inactive", "Active");
            }
            else if(filename.Contains("markerActive"))
            {
                return "markerInactive" + filename.Last();
            }
            return "";
        }

        public void Activate()
        {
            is_activated = !is_activated;
            // Exactly one of the two images is visible at a time.
            image_base.Visible = !is_activated;
            image_alt.Visible = is_activated;
        }

        public SignalGetComponent GetSignalComponent => signal;
    }
}
