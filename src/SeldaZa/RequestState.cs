using System;
using System.IO;
using System.Text;
using System.Net;

namespace CyraFen.SeldaZa
{
	// State object for reading client data asynchronously
	public class RequestState
	{
		// This class stores the State of the request.
		const int BufferSize = 1024;
		/// <summary>
		/// Decoded text accumulates here across reads.
		/// </summary>
		public StringBuilder RequestData;
		public byte[] BufferRead;
		public WebRequest Request;
		public Stream ResponseStream;
		// Create Decoder for appropriate enconding type.
		public Decoder StreamDecode = Encoding.Default.GetDecoder ();

		public RequestState()
		{
			// Reads into this buffer can take at most 1024 bytes at a time.
			BufferRead = new byte[BufferSize];
			RequestData = new StringBuilder(String.Empty);
			Request = null;
			ResponseStream = null;
		}
	}
}
