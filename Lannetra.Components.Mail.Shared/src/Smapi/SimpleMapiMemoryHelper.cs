/*
 * Copies a list of sequential-layout objects into one unmanaged block of back-to-back items for a
 * native call, and frees that block on Dispose. The native call reads the memory through Pointer,
 * so dispose only after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lannetra.Components.Mail.Shared.Smapi
{
    public class SimpleMapiMemoryHelper<T> : IDisposable
    {
        private readonly int _sizeOfItem;

        public IntPtr Pointer { get; }
        public int Count { get; }

        public SimpleMapiMemoryHelper(List<T> items)
        {
            Count = items.Count;

            // An empty list allocates nothing and leaves Pointer zero; GetSmapiMessage checks
            // Count and then leaves the matching MAPI fields unset.
            if (Count == 0)
            {
                Pointer = IntPtr.Zero;
                return;
            }

            // Items are stored contiguously. For example, three items of 24 bytes share one
            // 72-byte block at offsets 0, 24 and 48.
            _sizeOfItem = Marshal.SizeOf(typeof(T));
            Pointer = Marshal.AllocHGlobal(Count * _sizeOfItem);

            for (var i = 0; i < Count; i++)
            {
                var ptr = IntPtr.Add(Pointer, i * _sizeOfItem);
                Marshal.StructureToPtr(items[i], ptr, false);
            }
        }

        public void Dispose()
        {
            for (var i = 0; i < Count; i++)
            {
                // DestroyStructure frees the strings that StructureToPtr marshaled for each item,
                // before the block itself is released.
                Marshal.DestroyStructure<T>(IntPtr.Add(Pointer, i * _sizeOfItem));
            }
            Marshal.FreeHGlobal(Pointer);
        }
    }
}
