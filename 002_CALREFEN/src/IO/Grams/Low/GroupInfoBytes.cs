/*
 * Plain holder for the version 0x4B header fields, filled in file order by
 * ReadFormat4B.ReadHeader4B. Flags and Fversn come from the reader's constructor, and
 * ReadSpectralData later reads the stored counts, ranges and type codes.
 */
using System;

namespace CALREFEN.IO.Grams.Low
{
    public class GroupInfoBytes
    {
        public GramsFlags Flags;
        public byte Fversn;
        public byte Fexper;
        public char Fexp;
        public uint Fnpts;
        public double Ffirst;
        public double Flast;
        public uint Fnsub;
        public byte Fxtype;
        public byte Fytype;
        public byte Fztype;
        public byte Fpost;
        public uint Fdate;
        public string Fres;
        public string Fsource;
        public ushort Fpeakpt;
        /// <summary>
        /// Created with eight elements by the constructor and replaced by the array read in the
        /// header.
        /// </summary>
        public double[] Fspare;
        public string Fcmnt;
        public string Fcatxt;
        public uint Flogoff;
        public uint Fmods;
        public byte Fprocs;
        public byte Flevel;
        public ushort Fsampin;
        public float Ffactor;
        public string Fmethod;
        public float Fzinc;
        public string Freserv;
    }
}
