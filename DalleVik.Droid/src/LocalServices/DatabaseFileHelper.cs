/*
 * Resolves a file name to a full path under the app's documents folder, and is exposed through the
 * Xamarin.Forms dependency service.
 */
using System;
using Android.Util;
using DalleVik.Droid.LocalServices;
using DalleVik.Portable.Services;

[assembly: Xamarin.Forms.Dependency(typeof(DatabaseFileHelper))]
namespace DalleVik.Droid.LocalServices
{
    public class DatabaseFileHelper : IDatabaseFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            // MyDocuments maps to the app's private files folder on Android.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // Path.Combine returns an already rooted filename unchanged.
            return System.IO.Path.Combine(path, filename);
        }
    }
}
