using System;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Interfaces;
using Zalretec.KMAPI.HAL.Model;

namespace Zalretec.KMAPI.BAL
{
    /// <summary>
    /// Classe astratta che specializza il drive in un determinato bus. Quella base `HAL.Drive` è sempre
    /// seriale anche se olteriormente specializzata per un determinato bus.
    /// </summary>
    public abstract class BusDrive : IDrive, IArticle
    {
        /// <summary>
        /// Bus di comunicazione di riferimento per questo drive.
        /// </summary>
        public abstract BusDefinition Bus { get; }


        #region PROPERTIES -- IArticle
        public int ArticleNumber { get; internal set; }
        public byte ArticleIndex { get; internal set; }
        public string ArticleDesignation { get; internal set; }
        public string ArticleDescription { get; internal set; }
        public uint SerialNumber { get; internal set; }
        #endregion


        #region FIELDS -- IDrive
        public string Bootloader { get; internal set; }
        public Converter Converter { get; internal set; }
        public Firmware Firmware { get; internal set; } = new Firmware();
        #endregion


        /// <summary>
        /// Copies only Converter; article fields and Bootloader keep their defaults and Firmware is
        /// a fresh instance.
        /// </summary>
        protected BusDrive(BusDrive other)
        {
            Converter = other.Converter;
        }

        /// <summary>
        /// Internal, so drives are created only from within this assembly.
        /// </summary>
        internal BusDrive(Converter converter)
        {
            Converter = converter;
        }

        public override string ToString()
        {
            // Index is zero-padded to three digits, e.g. number 1234 and index 5 give "Name
            // (1234.005)".
            return $"{ArticleDesignation} ({ArticleNumber}.{ArticleIndex:000})";
        }
    }
}
