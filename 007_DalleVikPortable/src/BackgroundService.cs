namespace DalleVik.Portable
{
    public class BackgroundService
    {
        bool foreground;

        public BackgroundService ()
        {
        }

        public event StateChanged OnStateChanged;

        public bool Foreground
        {
            get
            {
                return foreground;
            }
            // Protected, so only subclasses change the state; the event fires only on an actual
            // change and carries the new value.
            protected set
            {
                if (foreground != value)
                {
                    foreground = value;
                    if (OnStateChanged != null)
                    {
                        OnStateChanged(value);
                    }
                }
            }
        }
    }
}
