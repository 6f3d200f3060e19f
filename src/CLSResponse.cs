/*
 * Pairs a post's outcome status with the response payload text.
 */
using System;

namespace CLSCLientLibrary
{
	public class CLSResponse
	{
		public Status CLSStatus { get; set; }
		public String Payload { get; set; }
	}
} 
