using System.Collections.Generic;
using System.Drawing;

namespace TCClr.Data
{
    /// <summary>
    /// The colour of a yarn.
    /// </summary>
    public class TCYarnColor
    {
        public TCYarnColor(Color rgb)
        {
            RGB = rgb;
        }

        public Color RGB { get; }
    }

    /// <summary>
    /// A yarn that guide bars are threaded with.
    /// </summary>
    public class TCYarn
    {
        public TCYarn(Color rgb)
        {
            YarnColor = new TCYarnColor(rgb);
        }

        public TCYarnColor YarnColor { get; }
    }

    /// <summary>
    /// The yarns of a project, referred to by index.
    /// </summary>
    public class TCYarns
    {
        private readonly List<TCYarn> mYarns = new List<TCYarn>();

        /// <summary>
        /// Adds a yarn and returns its index.
        /// </summary>
        public int Add(TCYarn yarn)
        {
            mYarns.Add(yarn);
            return mYarns.Count - 1;
        }

        /// <summary>
        /// Gets the yarn at index: the stored one, or a copy of it when copy is true.
        /// </summary>
        public TCYarn GetYarn(int index, bool copy)
        {
            var yarn = mYarns[index];
            return copy ? new TCYarn(yarn.YarnColor.RGB) : yarn;
        }
    }
}
