/*
 * Parses status strings into display resolutions and HDBaseT link states, and compares them by
 * value. Each ParseMultiple splits the raw text into records and passes each record to Parse.
 * Equals and GetHashCode use the same fields, so parsed results can be compared or used as keys.
 */
using System;
using System.Collections.Generic;

namespace Parametrics2
{
    public class DisplayResolution
    {
        public string Frequency { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }

        public bool Interlaced { get; set; }

        public static List<DisplayResolution> ParseMultiple(string raw)
        {
            List<DisplayResolution> Resolutions = new List<DisplayResolution>();
            // Records are separated by 'I', with empty pieces dropped;
            // "1920A1080A60ATRUEI1280A720A50AFALSE" yields two resolutions.
            string[] Lines = raw.Split(new[] { 'I' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string Line in Lines)
            {
                Resolutions.Add(Parse(Line));
            }
            return Resolutions;
        }

        public static DisplayResolution Parse(string raw)
        {
            // Fields split on 'A' are read as width, height, frequency and interlace flag. Fewer
            // than four fields throws IndexOutOfRangeException, and only exactly "TRUE" counts as
            // interlaced.
            string[] Words = raw.Split('A');
            DisplayResolution displayResolution = new DisplayResolution
            {
                Width = Words[0],
                Height = Words[1],
                Frequency = Words[2],
                Interlaced = Words[3] == ("TRUE") ? true : false
            };
            return displayResolution;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            DisplayResolution otherResolution = obj as DisplayResolution;
            if (otherResolution == null)
                return false;
            // Fields are compared as strings, so "60" and "060" differ.
            return
                 otherResolution.Frequency == Frequency &&
                 otherResolution.Width == Width &&
                 otherResolution.Height == Height &&
                 otherResolution.Interlaced == Interlaced;
        }

        public override int GetHashCode()
        {
            return Tuple.Create(Frequency, Width, Height, Interlaced).GetHashCode();
        }
    }

    public class HDBaseTLinkStatus
    {
        public Boolean Status { get; set; }

        public string Detail { get; set; }

        public static List<HDBaseTLinkStatus> ParseMultiple(string raw)
        {
            List<HDBaseTLinkStatus> HDBaseTLinks = new List<HDBaseTLinkStatus>();
            // Lines split on carriage return only and empty ones are dropped, so Parse never
            // receives an empty string from here.
            string[] Lines = raw.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string Line in Lines)
            {
                HDBaseTLinks.Add(Parse(Line));
            }
            return HDBaseTLinks;
        }

        public static HDBaseTLinkStatus Parse(string raw)
        {
            // The first character is the flag: '1' sets Status true and anything else false. The
            // rest becomes Detail, so "1abc" gives true and "abc". An empty string throws.
            HDBaseTLinkStatus hDBaseTLinkStatus = new HDBaseTLinkStatus
            {
                Status = (raw.Substring(0, 1) == ("1")) ? true : false,
                Detail = raw.Substring(1)
            };
            return hDBaseTLinkStatus;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            HDBaseTLinkStatus otherLinkStatus = obj as HDBaseTLinkStatus;
            if (otherLinkStatus == null)
                return false;
            return
                 otherLinkStatus.Status == Status &&
                 otherLinkStatus.Detail == Detail;
        }

        public override int GetHashCode()
        {
            return Tuple.Create(Status, Detail).GetHashCode();
        }
    }
}
