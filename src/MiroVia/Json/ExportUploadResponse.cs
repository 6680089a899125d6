/*
 * Serializable export upload reply made of a status code, an error title and an error description.
 */
using System;


namespace MiroVia.Json
{
	[Serializable]
	public struct ExportUploadResponse
	{
		public int status;
		public string errorTitle;
		public string errorDescription;
	}
}
