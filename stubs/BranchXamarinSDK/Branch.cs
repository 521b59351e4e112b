// Stands in for the Branch deep-linking SDK for Android: there is no Branch service here, so the instance is created and does nothing.
using Android.Content;

namespace BranchXamarinSDK
{
    public class BranchAndroid
    {
        static BranchAndroid instance;
        BranchAndroid() { }
        public static BranchAndroid GetAutoInstance(Context context) => instance ??= new BranchAndroid();
    }
}
