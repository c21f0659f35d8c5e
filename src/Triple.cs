using System.Windows;



namespace UnderGradFlash
{
    /// <summary>
    /// An immutable triple of double values.
    /// </summary>
    struct Triple
    {

        /// <summary>
        /// Fields are readonly and set only in the constructor, so a Triple never changes after
        /// creation.
        /// </summary>
        readonly double x, y, z;
        public Triple(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }




        /// <summary>
        /// The X value of the triple.
        /// </summary>
        public double X() { return x; }

        /// <summary>
        /// The Y value of the triple.
        /// </summary>
        public double Y() { return y; }

        /// <summary>
        /// The Z value of the triple.
        /// </summary>
        public double Z() { return z; }


    }
}
