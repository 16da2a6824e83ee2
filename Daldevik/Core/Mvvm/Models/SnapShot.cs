/*
 * Stores one snapshot image and its comment for an Issue, linked by FKey_Issue, both kept through
 * tracked GetValue/SetValue properties.
 */
using System;

namespace Daldevik.Core.Mvvm.Models
{
    using Daldevik.Database.Attribs;
    using Daldevik.Database.Abstracts;

    [SQLTable]
    public class SnapShot : AbsPhoto, IDisposable
    {
        public long FKey_Issue { get; set; }

        [PropTrack]
        public string Comment
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        [PropTrack]
        public byte[] ImgBin
        {
            get => GetValue<byte[]>();
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Drops the image bytes through the tracked setter, then forces a full garbage collection.
        /// </summary>
        public void Dispose()
        {
            ImgBin = null;
            GC.Collect();
        }
    }
}
