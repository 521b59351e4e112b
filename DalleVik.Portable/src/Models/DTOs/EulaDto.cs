namespace DalleVik.Portable.Models.DTOs
{
    /// <summary>An end-user licence agreement as the server sends it.</summary>
    public class EulaDto
    {
        public string Text { get; set; }

        public string Version { get; set; }

        public AppSku Type { get; set; }

        public Eula ToEula()
        {
            return new Eula { Text = Text, Version = Version, Type = Type };
        }
    }
}
