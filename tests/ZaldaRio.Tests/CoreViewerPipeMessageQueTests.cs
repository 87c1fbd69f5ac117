using AlmeVio;
using Xunit;

namespace ZaldaRio.Tests
{
    public class CoreViewerPipeMessageQueTests
    {
        [Fact]
        public void EachQueuedViewerMessageIsSignalledOnceAndTakenInOrder()
        {
            var que = new CoreViewerPipeMessageQue();
            que.EnqueMessage("101|chat");
            que.EnqueMessage("102|whiteboard");

            Assert.True(que.CoreviewerMsgSemaphore.WaitOne(0));
            Assert.Equal("101|chat", que.DequeMessage());
            Assert.True(que.CoreviewerMsgSemaphore.WaitOne(0));
            Assert.Equal("102|whiteboard", que.DequeMessage());
            Assert.False(que.CoreviewerMsgSemaphore.WaitOne(0));
            Assert.Null(que.DequeMessage());
        }
    }
}
