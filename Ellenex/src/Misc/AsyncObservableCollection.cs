/*
 * Queues adds and clears of an observable collection onto the application dispatcher with
 * BeginInvoke, so callers on any thread return at once and the change runs later on the UI thread.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace Ellenex.Misc
{
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private delegate void AddObjDelegate(T obj);

        public void AddAsync(T obj)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            AddObjDelegate dlgAddObj = new AddObjDelegate(AddObjHandler);

            dispatcher.BeginInvoke(dlgAddObj, obj );
        }

        private delegate void ClearDelegate();

        public void ClearAsync()
        {
            Application.Current.Dispatcher.BeginInvoke(new ClearDelegate(ClearHandler));
        }

        private void ClearHandler()
        {
            Clear();
        }

        private void AddObjHandler(T obj)
        {
            // Items added A then B end up listed B, A.
            Insert(0, obj); // Insert at the top of the list for better visibility
        }
    }
}
