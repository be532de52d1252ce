using System.Collections.Generic;
using System.Text;

namespace MS.ErrorReporting
{
    /// <summary>
    /// Keeps the newest Size items and drops the oldest; ToString gives their texts oldest first.
    /// </summary>
    internal sealed class RingBuffer<T>
    {
        public RingBuffer(int size)
        {
            this.size = size;
        }

        public int Size
        {
            get { return size; }
            set
            {
                lock (items)
                {
                    size = value;
                    Trim();
                }
            }
        }

        public void AddData(T data)
        {
            lock (items)
            {
                items.Enqueue(data);
                Trim();
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            lock (items)
            {
                foreach (T item in items)
                {
                    text.Append(item);
                }
            }
            return text.ToString();
        }

        private void Trim()
        {
            while (items.Count > 0 && items.Count > size)
            {
                items.Dequeue();
            }
        }

        private int size;
        private Queue<T> items = new Queue<T>();
    }
}
