/*
 * Keeps native Roaring bitmaps of unsigned integers under string keys, creating them lazily on
 * first write and treating an absent key as empty on read. Set operations build a temporary
 * bitmap, copy it to an array and dispose it, so callers get plain arrays back. The service owns
 * its stored bitmaps: Set and Deserialize dispose the bitmap they replace, and Dispose frees them
 * all.
 */
using RoaringBitmap = Roaring.Net.CRoaring.Roaring32Bitmap;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Logic.Helper {
    public class BitmapService : IDisposable {
        private readonly Dictionary<string, RoaringBitmap> _bitmaps;
        private bool _disposed = false;

        public BitmapService() {
            _bitmaps = new Dictionary<string, RoaringBitmap>();
        }

        /// <summary>
        /// Returns the stored instance itself, so a caller that disposes it leaves a disposed
        /// bitmap under the key.
        /// </summary>
        public RoaringBitmap GetOrCreate(string key) {
            if (!_bitmaps.TryGetValue(key, out var bitmap)) {
                bitmap = new RoaringBitmap();
                _bitmaps[key] = bitmap;
            }
            return bitmap;
        }

        public void Add(string key, uint value) {
            var bitmap = GetOrCreate(key);
            bitmap.Add(value);
        }

        /// <summary>
        /// Remove and Contains never create a missing key; it simply reads as empty.
        /// </summary>
        public void Remove(string key, uint value) {
            if (_bitmaps.TryGetValue(key, out var bitmap)) {
                bitmap.Remove(value);
            }
        }

        public bool Contains(string key, uint value) {
            if (_bitmaps.TryGetValue(key, out var bitmap)) {
                return bitmap.Contains(value);
            }
            return false;
        }

        public uint[] Intersect(string keyA, string keyB) {
            // A missing key on either side gives an empty result, the same as intersecting with an
            // empty set.
            if (!_bitmaps.TryGetValue(keyA, out var bitmapA) ||
                !_bitmaps.TryGetValue(keyB, out var bitmapB))
                return new uint[0];

            using (var result = bitmapA.And(bitmapB))
                return result.ToArray();
        }

        /// <summary>
        /// Unlike Intersect, this registers empty bitmaps for missing keys as a side effect.
        /// </summary>
        public uint[] Union(string keyA, string keyB) {
            var bitmapA = GetOrCreate(keyA);
            var bitmapB = GetOrCreate(keyB);
            using (var result = bitmapA.Or(bitmapB))
                return result.ToArray();
        }

        /// <summary>
        /// Computes A minus B: with A = {1,2,3} and B = {2} the result is [1,3]; a missing B
        /// returns A's values unchanged.
        /// </summary>
        public uint[] Difference(string keyA, string keyB) {
            if (!_bitmaps.TryGetValue(keyA, out var bitmapA))
                return new uint[0];
            if (!_bitmaps.TryGetValue(keyB, out var bitmapB))
                return bitmapA.ToArray();

            using (var result = bitmapA.AndNot(bitmapB))
                return result.ToArray();
        }

        /// <summary>
        /// Returns null, not an empty array, for a missing key.
        /// </summary>
        public byte[] Serialize(string key) {
            if (!_bitmaps.TryGetValue(key, out var bitmap))
                return null;
            return bitmap.Serialize();
        }

        /// <summary>
        /// The returned bitmap is not stored, so the service never disposes it.
        /// </summary>
        public RoaringBitmap Deserialize(byte[] data) {
            return RoaringBitmap.Deserialize(data);
        }

        public void Deserialize(string key, byte[] data) {
            // Null or empty data leaves any existing bitmap under the key in place.
            if (data == null || data.Length == 0) return;

            var bitmap = RoaringBitmap.Deserialize(data);

            if (_bitmaps.TryGetValue(key, out var existing)) {
                // The replaced bitmap is disposed once the new one exists, because once
                // overwritten nothing else frees its native memory.
                existing.Dispose();
            }

            _bitmaps[key] = bitmap;
        }

        public void Set(string key, uint[] values) {
            if (_bitmaps.TryGetValue(key, out var existing)) existing.Dispose();
            // Null or empty values still replace the key with an empty bitmap.
            _bitmaps[key] = values != null && values.Length > 0
                ? RoaringBitmap.FromValues(values)
                : new RoaringBitmap();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                // The finalizer passes false, so it only marks the service disposed and leaves the
                // bitmaps alone.
                if (disposing) {
                    foreach (var bitmap in _bitmaps.Values) {
                        bitmap.Dispose();
                    }
                    _bitmaps.Clear();
                }
                _disposed = true;
            }
        }

        ~BitmapService() {
            Dispose(false);
        }
    }
}
