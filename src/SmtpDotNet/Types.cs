namespace SmtpDotNet {
	/// <summary>
	/// The MIME content types the part builders handle
	/// </summary>
	public enum ContentTypes {
		TEXT_PLAIN,
		TEXT_HTML,
		IMAGE_GIF,
		IMAGE_JPEG,
		IMAGE_PNG,
		APPLICATION_OCTET_STREAM
	}

	/// <summary>
	/// The character sets a text part is labelled with
	/// </summary>
	public enum CharsetTypes {
		US_ASCII,
		ISO_8859_1
	}

	/// <summary>
	/// The content transfer encodings of a part
	/// </summary>
	public enum EncodingTypes {
		_7BIT,
		QUOTED_PRINTABLE,
		BASE64
	}
}
