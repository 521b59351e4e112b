/*
 * Describes how the user's own marker is drawn on a map: colour, optional heading, error value,
 * position and whether the icon shows. The constructor is private, so instances come only from
 * Builder. A builder starts either fresh with defaults or from a copy of an existing instance
 * through ToBuilder, and is then changed with chained With, Remove and ShowsUserIcon calls before
 * Build.
 */
namespace DalleVik.Portable.Models
{
    public class UserMapProperties
    {
        /// <summary>
        /// Defaults for a fresh builder: blue, no heading, zero error, a GeoCoordinate built from
        /// (0, 0), icon hidden.
        /// </summary>
        public EntityColor Color { get; private set; } = EntityColor.Blue;
        public float? Heading { get; private set; }
        public double Error { get; private set; }
        public ILatLon Position { get; private set; } = new GeoCoordinate(0, 0);
        public bool ShowUserIcon { get; private set; }

        private UserMapProperties()
        {
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        public class Builder
        {
            private UserMapProperties user;

            public Builder()
            {
                user = new UserMapProperties();
            }

            public Builder(UserMapProperties user)
            {
                // Copies each value into a new instance so edits through this builder leave the
                // source untouched; Position is assigned as the same reference.
                this.user = new UserMapProperties
                {
                    Color = user.Color,
                    Error = user.Error,
                    Heading = user.Heading,
                    Position = user.Position,
                    ShowUserIcon = user.ShowUserIcon
                };
            }
            /// <summary>
            /// Returns the builder's own instance rather than a copy, so further calls on this
            /// builder change objects already built.
            /// </summary>
            public UserMapProperties Build()
            {
                return user;
            }

            public Builder WithPosition(ILatLon position)
            {
                user.Position = position;
                return this;
            }

            /// <summary>
            /// Leaves Position null, replacing the (0, 0) default.
            /// </summary>
            public Builder RemovePosition()
            {
                user.Position = null;
                return this;
            }

            public Builder WithHeading(float heading)
            {
                user.Heading = heading;
                return this;
            }

            public Builder RemoveHeading()
            {
                user.Heading = null;
                return this;
            }

            public Builder WithError(double error)
            {
                user.Error = error;
                return this;
            }

            public Builder WithColor(EntityColor color)
            {
                user.Color = color;
                return this;
            }

            public Builder ShowsUserIcon(bool showUserIcon)
            {
                user.ShowUserIcon = showUserIcon;
                return this;
            }
        }
    }
}
