using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using RAW_Protocols.DNS;
using Xunit;

namespace Tests
{
    public class CollectionTests
    {
        // A UI thread's context: what is posted to it waits until that thread runs it
        private class QueueContext : SynchronizationContext
        {
            public readonly Queue<(SendOrPostCallback, object)> Posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue((d, state));
        }

        private static void OnAnotherThread(ThreadStart action)
        {
            var thread = new Thread(action);
            thread.Start();
            thread.Join();
        }

        private static void RunPosted(QueueContext context)
        {
            while (context.Posted.Count > 0)
            {
                var (callback, state) = context.Posted.Dequeue();
                callback(state);
            }
        }

        [Fact]
        public void ChangesMadeOnAnotherThreadAreRaisedOnTheContextOfCreation()
        {
            var context = new QueueContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            Lorvarix.Collection<ResourceRecord> records;
            try
            {
                records = new Lorvarix.Collection<ResourceRecord>();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            var raised = new List<string>();
            records.CollectionChanged += (sender, e) => raised.Add(e.Action.ToString());
            records.CollectionItemChanged += (sender, e) => raised.Add(((TXTRecord)sender).Strings[0] + " " + e.PropertyName);

            var txt = new TXTRecord { Name = "Stage._parametrics._tcp.local" };
            OnAnotherThread(() =>
            {
                records.Add(txt);
                txt.Strings = new List<string> { "IPSettings" };
            });

            Assert.Empty(raised);
            RunPosted(context);
            Assert.Equal(new[] { "Add", "IPSettings Strings" }, raised);

            OnAnotherThread(() =>
            {
                records.Remove(txt);
                txt.Strings = new List<string> { "Gone" }; // no longer watched
            });
            RunPosted(context);
            Assert.Equal(new[] { "Add", "IPSettings Strings", "Remove" }, raised);
        }
    }
}
