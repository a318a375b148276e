/*
 * Defers each content change notification. The overridden Add, Update and Delete start an async
 * task that waits delayLength milliseconds and then runs the base method, which builds and emits
 * the message. Callers return as soon as the task starts.
 */
using System.Threading.Tasks;
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Triggers {
    public class DelayedContentChangeTrigger : ContentChangeTrigger {
        private readonly int delayLength;

        /// <summary>
        /// delayLength defaults to 15000 ms, that is 15 seconds before each message goes out.
        /// </summary>
        public DelayedContentChangeTrigger(
            IMessageEmitter messageEmitter,
            IContentMessageFactory messageFactory,
            int delayLength = 15000)
            : base(messageEmitter, messageFactory)
        {
            this.delayLength = delayLength;
        }

        public override void Add(ContentId content) {
            // The returned task is not awaited, so Add returns before the delay ends.
            this.AddAfterDelay(content);
        }

        public override void Delete(ContentId content) {
            this.DeleteAfterDelay(content);
        }

        public override void Update(ContentId content) {
            this.UpdateAfterDelay(content);
        }

        async Task AddAfterDelay(ContentId content) {
            await Task.Delay(this.delayLength);
            base.Add(content);
        }

        async Task DeleteAfterDelay(ContentId content) {
            await Task.Delay(this.delayLength);
            base.Delete(content);
        }

        async Task UpdateAfterDelay(ContentId content) {
            await Task.Delay(this.delayLength);
            base.Update(content);
        }
    }
}
