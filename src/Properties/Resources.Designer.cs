namespace Tribes.Properties
{
    /// <summary>
    /// Strongly typed access to Properties\Resources.resx, in the form the resource designer writes.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("Tribes.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Buddha_SuedSauele
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Buddha_SuedSauele"); }
        }
    }
}
