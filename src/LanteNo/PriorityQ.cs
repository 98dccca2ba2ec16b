using System;
using System.Collections.Generic;

namespace LanteNo
{
    /// <summary>
    /// Fixed-capacity max-heap of floats stored from index 1. Slot 0 is never used, so the parent
    /// of nd is nd/2 and its children are 2nd and 2nd+1.
    /// </summary>
    public class PriorityQ
    {
        private List<float> mHeap;
        private int mSize;
        private int mMaxSize;

        public PriorityQ(int MaxSize)
        {
            mMaxSize = MaxSize;
            mSize = 0;
            mHeap = new List<float>(MaxSize + 1);
            for (int i = 0; i < MaxSize + 1; ++i)
            {
                mHeap.Add(0f);
            }
        }

        private void ReorderUpwards(ref List<float> heap, int nd)
        {
            while (nd > 1 && heap[nd / 2] < heap[nd])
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
                // child < HeapSize ensures child+1 is still inside the heap.
                if (child < HeapSize && heap[child] < heap[child + 1])
                    ++child;
                if (heap[nd] < heap[child])
                {
                    //swap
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
        public void Insert(float item)
        {
            // Throws once MaxSize items are held.
            if (mSize + 1 > mMaxSize)
            {
                throw new Exception("mSize+1 must be minor than or equal mMaxSize.");
            }
            ++mSize;
            mHeap[mSize] = item;
            ReorderUpwards(ref mHeap, mSize);
        }

        /// <summary>
        /// Get the Time that Has the Biggest Value, and Delete it from the Heap
        /// </summary>
        /// <returns>Max Time</returns>
        public float pop()
        {
            //swap max into position
            float tmp = mHeap[1];
            mHeap[1] = mHeap[mSize];
            mHeap[mSize] = tmp;

            // The old maximum now sits at mSize, outside the size-1 range being reordered. After
            // inserting 3, 7 and 5, pop returns 7 and leaves [5, 3].
            ReorderDownwards(ref mHeap, 1, mSize - 1);
            return mHeap[mSize--];
        }

        /// <summary>
        /// Retrieve the Time in the First Position
        /// </summary>
        /// <returns>Time in position 1</returns>
        public float Peek()
        {
            return mHeap[1];
        }
    }
}
