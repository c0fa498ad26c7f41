/*
 * Carries import progress to listeners: the item just handled and the count handled so far, both
 * set once in the constructor and read-only. The delegates give handler signatures for this and
 * two other event-argument types.
 */
using System;

namespace CyraFen.SeldaZa
{
    public class ImportItemEventArgs : EventArgs
    {
        private readonly string _item;
        private readonly int _count;

        public ImportItemEventArgs(string item, int count)
        {
            _item = item;
            _count = count;
        }

        public string Item
        {
            get { return _item; }
        }

        public int Count
        {
            get { return _count; }
        }
    }

    public delegate void ImportItemEventHandler(object sender, ImportItemEventArgs e);
    public delegate void FavoriteEventHandler(object sender, FavoriteEventArgs e);
    public delegate void ImportFileEventHandler(object sender, ImportFileEventArgs e);
}
