/*
 * Provides two binary min-heaps stored 1-based in Lists, so node n has children 2n and 2n+1 and
 * slot 0 is never used. PriorityQLow orders floats. IndexedPriorityQLow orders integer indices by
 * their values in a caller-owned key list and keeps an inverse map so a key can be lowered and
 * re-sifted. Both have a capacity fixed at construction: insert sifts up, and pop swaps the root
 * with the last item, sifts down the rest and returns it.
 */
using System;
using System.Collections.Generic;


namespace LanteNo
{
    public class PriorityQLow
    {
        private List<float> mHeap;
        private int mSize;
        private int mMaxSize;

        public PriorityQLow(int MaxSize)
        {
            mMaxSize = MaxSize;
            mSize = 0;
            // MaxSize+1 slots are filled with zeros up front so indices 1..MaxSize can be assigned
            // directly.
            mHeap = new List<float>(mMaxSize + 1);
            for (int i = 0; i < mMaxSize + 1; ++i)
            {
                mHeap.Add(0f);
            }
        }

        private void ReorderUpwards(ref List<float> heap, int nd)
        {
            // Sift up: swaps with the parent while the parent is larger, so the smallest value
            // reaches slot 1.
            while (nd > 1 && heap[nd / 2] > heap[nd])
            {
                float tmp = heap[nd / 2];
                heap[nd / 2] = heap[nd];
                heap[nd] = tmp;
                nd /= 2;
            }
        }

        private void ReorderDownwards(ref List<float> heap, int nd, int HeapSize)
        {
            while (2 * nd <= HeapSize)
            {
                int child = 2 * nd;
                // child < HeapSize means a right child exists; the smaller of the two children is
                // chosen.
                if (child < HeapSize && heap[child] > heap[child + 1])
                    ++child;
                if (heap[nd] > heap[child])
                {
                    float temp = heap[child];
                    heap[child] = heap[nd];
                    heap[nd] = temp;
                    nd = child;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Verify if the Priority is Empty
        /// </summary>
        public bool empty()
        {
            return mSize == 0;
        }

        /// <summary>
        /// Add a new time into the queue
        /// </summary>
        /// <param name="item">Time to Save</param>
        public void insert(float item)
        {
            // Inserting past the capacity given to the constructor throws.
            if (mSize + 1 > mMaxSize)
                throw new Exception("mSize+1 must be minor than or equal mMaxSize");
            ++mSize;
            mHeap[mSize] = item;
            ReorderUpwards(ref mHeap, mSize);
        }

        /// <summary>
        /// Get the Time that Has the Smallest Value, and Delete it from the Heap
        /// </summary>
        /// <returns>Min Time</returns>
        public float pop()
        {
            // Expects a non-empty queue; the root is moved to the last slot so it can be returned
            // after the shrink.
            float tmp = mHeap[1];
            mHeap[1] = mHeap[mSize];
            mHeap[mSize] = tmp;

            // The sift-down covers only mSize-1 items, so the removed value is not pulled back in.
            // For [_,2,5,3], the swap gives [_,3,5,2], 3 stays above 5, and 2 is returned.
            ReorderDownwards(ref mHeap, 1, mSize - 1);
            return mHeap[mSize--];
        }

        /// <summary>
        /// Retrieve the Time in the First Position
        /// </summary>
        /// <returns>Time in position 1</returns>
        public float peek()
        {
            // Returns the minimum without removing it; on an empty queue it returns whatever slot
            // 1 last held, which is 0 before any insert.
            return mHeap[1];
        }
    }

    public class IndexedPriorityQLow
    {
        /// <summary>
        /// The constructor stores the caller's list reference, so later changes to those keys
        /// affect ordering.
        /// </summary>
        private List<float> mKeys;
        private List<int> mHeap;
        /// <summary>
        /// Maps an index to its current heap slot; Swap keeps it in step with mHeap.
        /// </summary>
        private List<int> mInvertedHeap;
        private int mSize;
        private int mMaxSize;

        /// <summary>
        /// Indices passed to insert must be below MaxSize+1, the size of the inverse map.
        /// </summary>
        public IndexedPriorityQLow(List<float> keys, int MaxSize)
        {
            mKeys = keys;
            mMaxSize = MaxSize;
            mHeap = new List<int>(MaxSize + 1);
            mInvertedHeap = new List<int>(MaxSize + 1);
            for (int i = 0; i < MaxSize + 1; ++i)
            {
                mHeap.Add(0);
                mInvertedHeap.Add(0);
            }
        }

        private void Swap(int a, int b)
        {
            // Swaps heap slots and then rewrites both inverse entries, so ChangePriority can still
            // find each index.
            int temp = mHeap[a];
            mHeap[a] = mHeap[b];
            mHeap[b] = temp;

            //change the handles too
            mInvertedHeap[mHeap[a]] = a;
            mInvertedHeap[mHeap[b]] = b;
        }

        private void ReorderUpwards(int nd)
        {
            while (nd > 1 && (mKeys[mHeap[nd / 2]] > mKeys[mHeap[nd]]))
            {
                Swap(nd / 2, nd);
                nd /= 2;
            }
        }

        private void ReorderDownwards(int nd, int HeapSize)
        {
            while (2 * nd <= HeapSize)
            {
                int child = 2 * nd;

                if ((child < HeapSize) && (mKeys[mHeap[child]] > mKeys[mHeap[child + 1]])) 
                    ++child;

                if (mKeys[mHeap[nd]] > mKeys[mHeap[child]])
                {
                    Swap(child, nd);
                    //move the current node down the tree
                    nd = child;
                }
                else
                {
                    break;
                }
            }
        }

        public bool empty()
        {
            return mSize == 0;
        }

        public void insert(int idx)
        {
            if (mSize + 1 > mMaxSize)
            {
                throw new Exception("mSize must be minor than mMaxSize");
            }
            ++mSize;
            mHeap[mSize] = idx;
            mInvertedHeap[idx] = mSize;
            ReorderUpwards(mSize);
        }

        public int Pop()
        {
            Swap(1, mSize);
            ReorderDownwards(1, mSize - 1);
            // Returns the index whose key is smallest.
            return mHeap[mSize--];
        }

        /// <summary>
        /// Only sifts upward, so it handles a key that was lowered; the caller changes mKeys[idx]
        /// first, and idx must already be in the heap.
        /// </summary>
        public void ChangePriority(int idx)
        {
            ReorderUpwards(mInvertedHeap[idx]);
        }
    }
}
