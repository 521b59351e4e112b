/*
 * Event arguments carrying an arbitrary payload and the type of the source that raised the share;
 * both are optional and default to null.
 */
namespace DalleVik.Portable
{
    using System;

    /// <summary>
    /// Share content event args.
    /// </summary>
    public class ShareContentEventArgs : EventArgs
    {
        public ShareContentEventArgs(object parameter = null, Type sourceType = null)
        {
            this.Parameter = parameter;
            this.SourceType = sourceType;
        }

        public object Parameter { get; set; }

        public Type SourceType { get; set; }
    }
}
