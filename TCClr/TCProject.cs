namespace TCClr.Data
{
    /// <summary>
    /// Kinds of tricot design.
    /// </summary>
    public enum TCProjectType
    {
        FrontTricotOnly,
        BothFaceTricot
    }

    /// <summary>
    /// Settings of a design that are not tied to one guide bar.
    /// </summary>
    public class TCEnvironment
    {
        /// <summary>
        /// The number of courses of the design.
        /// </summary>
        public int Course { get; set; }

        /// <summary>
        /// The kind of the design.
        /// </summary>
        public TCProjectType ProjectType { get; set; }
    }

    /// <summary>
    /// A warp-knit design: its settings, guide bars, yarns and chainlinks.
    /// </summary>
    public class TCProject
    {
        public TCEnvironment Environment { get; } = new TCEnvironment();

        public TCGuideBars GuideBars { get; } = new TCGuideBars();

        public TCYarns Yarns { get; } = new TCYarns();

        public TCChainlinks Chainlinks { get; } = new TCChainlinks();
    }
}
