/*
 * Adds the plugin's runtime controls: two getters read its visibility and light, and four setters
 * change color, minimum zoom, opacity and visibility. Each call goes through the shared peer
 * member table and names the Java method by its name plus JNI signature, with any argument packed
 * into a one-slot stack array.
 */
using System;
using Android.Graphics;
using Android.Runtime;
using Java.Interop;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Style.Light;

namespace Com.Mapbox.Mapboxsdk.Plugins.Building
{
    public partial class BuildingPlugin : Java.Lang.Object
    {
        public unsafe bool IsVisible
        {
            [Android.Runtime.Register("isVisible", "()Z", "")]
            get
            {
                // Z in the signature marks a Java boolean, and the value is read from Java on
                // every access.
                return JniPeerMembers.InstanceMethods.InvokeAbstractBooleanMethod("isVisible.()Z", this, null);
            }
        }

        public unsafe Light Light
        {
            [Android.Runtime.Register("getLight", "()Lcom/mapbox/mapboxsdk/style/light/Light;", "")]
            get
            {
                // The returned local reference is handed to the wrapper, which takes ownership of
                // it.
                return Java.Lang.Object.GetObject<Light>(JniPeerMembers.InstanceMethods.InvokeAbstractObjectMethod("getLight.()Lcom/mapbox/mapboxsdk/style/light/Light;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// The color crosses as one int (I), the packed form that Android color ints use.
        /// </summary>
        [Android.Runtime.Register("setColor", "(I)V", "")]
        public unsafe void SetColor(int color)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            args[0] = new JniArgumentValue(color);
            JniPeerMembers.InstanceMethods.InvokeAbstractVoidMethod("setColor.(I)V", this, args);
        }

        /// <summary>
        /// F marks a Java float, and the zoom value is passed through unchanged.
        /// </summary>
        [Android.Runtime.Register("setMinZoomLevel", "(F)V", "")]
        public unsafe void SetMinZoomLevel(float minZoomLevel)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            args[0] = new JniArgumentValue(minZoomLevel);
            JniPeerMembers.InstanceMethods.InvokeAbstractVoidMethod("setMinZoomLevel.(F)V", this, args);
        }

        [Android.Runtime.Register("setOpacity", "(F)V", "")]
        public unsafe void SetOpacity(float opacity)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            args[0] = new JniArgumentValue(opacity);
            JniPeerMembers.InstanceMethods.InvokeAbstractVoidMethod("setOpacity.(F)V", this, args);
        }

        [Android.Runtime.Register("setVisibility", "(Z)V", "")]
        public unsafe void SetVisibility(bool visible)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            args[0] = new JniArgumentValue(visible);
            JniPeerMembers.InstanceMethods.InvokeAbstractVoidMethod("setVisibility.(Z)V", this, args);
        }
    }
}
