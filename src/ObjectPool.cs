/*
 * Keeps a lock-guarded stack of reusable T instances, filled up front by the allocator. Get pops a
 * cached instance and runs the initializer on it, or calls the allocator when the stack is empty.
 * Release runs the uninitializer and pushes the item back. Nothing caps the stack, so the pool can
 * grow past its initial count.
 */
using System;
using System.Collections.Generic;


namespace GeneralUtilities {
    //
    //  Provides simple object pooling functionality.  The client is given
    //    an opportunity to provide callbacks to (un)initialize members
    //    of the pool.
    //
    public class ObjectPool<T> where T: class {
        private readonly Object _poolLock;
        private Stack<T> _cachedObjects;
        private AllocationHandler<T> _allocator;
        private Action<T> _initializer;
        private Action<T> _uninitializer;

        public ObjectPool(AllocationHandler<T> allocator) : this(16, allocator) {
        }

        public ObjectPool(int initialCount, AllocationHandler<T> allocator) : this(initialCount, allocator, null, null) {
        }

        public ObjectPool(int initialCount, AllocationHandler<T> allocator, Action<T> initializer, Action<T> uninitializer) {
            if (allocator == null) {
                throw new ArgumentNullException("allocator");
            }

            _poolLock = new Object();
            _cachedObjects = new Stack<T>(initialCount);
            _allocator = allocator;
            // Missing callbacks become no-op delegates, so Get and Release can call them without
            // null checks.
            _initializer = (initializer != null) ? initializer : delegate(T buf) {};
            _uninitializer = (uninitializer != null) ? uninitializer : delegate(T buf) { };

            //  Pre-fill the pool
            for (int i = 0; i < initialCount; i++) {
                _cachedObjects.Push(_allocator());
            }
        }

        public T Get() {
            T obj;
            bool wasCached;
            lock (_poolLock) {
                // Freshly allocated objects skip the initializer. For example, with two cached
                // items, the third Get allocates and returns an object that the initializer never
                // touched.
                if (_cachedObjects.Count > 0) {
                    obj = _cachedObjects.Pop();
                    wasCached = true;
                } else {
                    obj = _allocator();
                    wasCached = false;
                }
            }

            if (wasCached) {
                _initializer(obj);
            }

            return obj;
        }

        /// <summary>
        /// Nothing checks for duplicates: releasing one item twice pushes it twice, so two later
        /// Gets can return the same object.
        /// </summary>
        public void Release(T item) {
            lock (_poolLock) {
                _uninitializer(item);
                _cachedObjects.Push(item);
            }
        }
    }
}
