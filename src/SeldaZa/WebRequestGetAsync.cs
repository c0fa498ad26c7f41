/*
 * Turns an asynchronous web request into a blocking call. Read starts BeginGetResponse, and the
 * callbacks chain BeginRead calls that decode each buffer into the state's text, with Finish
 * called once at the end. Read blocks on an event until Finish sets it, then rethrows any stored
 * callback failure as a WebException on the caller's thread. Each instance serves one request,
 * since the event is never reset.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CyraFen.SeldaZa
{
    /// <summary>
    /// Reads a web page asynchronously (BeginGetResponse, BeginRead) and waits for its text.
    /// </summary>
    public class WebRequestGetAsync
    {
        ManualResetEvent allDone = new ManualResetEvent(false);
        Exception error;

        public static string Execute(string url)
        {
            return new WebRequestGetAsync().Read(url, new RequestState());
        }

        public static string ExecuteEx(string url, string encodingName)
        {
            RequestState state = new RequestState();
            // A Decoder keeps partial multibyte sequences between reads, so a character split
            // across two buffers still decodes correctly.
            state.StreamDecode = Encoding.GetEncoding(encodingName).GetDecoder();
            return new WebRequestGetAsync().Read(url, state);
        }

        string Read(string url, RequestState state)
        {
            state.Request = WebRequest.Create(url);
            // Mono's request continues on the caller's context: begin it without the UI's, which is blocked below.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                IAsyncResult result = state.Request.BeginGetResponse(RespCallback, state);
                // an asynchronous request ignores its Timeout: abort it when no response has come by then
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, TimeoutCallback, state.Request, state.Request.Timeout, true);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            // Waits for Finish, which a callback runs on another thread; a timeout abort makes
            // EndGetResponse throw, and that exception ends up in error.
            allDone.WaitOne();
            if (error != null)
            {
                throw new WebException(error.Message, error);
            }
            return state.RequestData.ToString();
        }

        static void TimeoutCallback(object request, bool timedOut)
        {
            // timedOut is false when the response came in time, and then nothing is done; the wait
            // was registered to run only once.
            if (timedOut)
            {
                ((WebRequest)request).Abort();
            }
        }

        void RespCallback(IAsyncResult ar)
        {
            RequestState state = (RequestState)ar.AsyncState;
            try
            {
                state.ResponseStream = state.Request.EndGetResponse(ar).GetResponseStream();
                state.ResponseStream.BeginRead(state.BufferRead, 0, state.BufferRead.Length, ReadCallBack, state);
            }
            catch (Exception ex)
            {
                Finish(state, ex);
            }
        }

        void ReadCallBack(IAsyncResult ar)
        {
            RequestState state = (RequestState)ar.AsyncState;
            try
            {
                // EndRead returns 0 only at the end of the body, and only then does Finish run
                // without an error.
                int read = state.ResponseStream.EndRead(ar);
                if (read > 0)
                {
                    // The character count is taken first so the array fits this chunk exactly;
                    // bytes the decoder holds back add nothing until the next chunk.
                    char[] chars = new char[state.StreamDecode.GetCharCount(state.BufferRead, 0, read)];
                    state.StreamDecode.GetChars(state.BufferRead, 0, read, chars, 0);
                    state.RequestData.Append(chars);
                    state.ResponseStream.BeginRead(state.BufferRead, 0, state.BufferRead.Length, ReadCallBack, state);
                    return;
                }
                Finish(state, null);
            }
            catch (Exception ex)
            {
                Finish(state, ex);
            }
        }

        void Finish(RequestState state, Exception ex)
        {
            // error is written before the event is set, so Read sees it once WaitOne returns.
            error = ex;
            if (state.ResponseStream != null)
            {
                state.ResponseStream.Close();
            }
            allDone.Set();
        }
    }
}
