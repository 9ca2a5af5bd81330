#pragma warning disable 1591

namespace Common.Define
{
	/// <summary>
	/// 压缩质量，0清晰压缩, 1普通压缩, 2极限压缩
	/// </summary>
	public enum CompressType
	{
		COMPRESS_TYPE_CLARITY = 0,
		COMPRESS_TYPE_NORMAL = 1,
		COMPRESS_TYPE_CONDENSE = 2,
	}

	public enum EnumImgRotate
	{
		ROTATE_0 = 0,
		ROTATE_90 = 1,
		ROTATE_180 = 2,
		ROTATE_270 = 3,
		ROTATE_HORI = 4,
		ROTATE_VERT = 5,
	}

	public enum EnumWatermarkPos
	{
		WATERMAEK_POS_0 = 0,
		WATERMAEK_POS_1 = 1,
		WATERMAEK_POS_2 = 2,
		WATERMAEK_POS_3 = 3,
		WATERMAEK_POS_4 = 4,
		WATERMAEK_POS_5 = 5,
		WATERMAEK_POS_6 = 6,
		WATERMAEK_POS_7 = 7,
		WATERMAEK_POS_8 = 8,
		WATERMAEK_POS_9 = 9,
	}

	public enum EnumWatermarkType
	{
		/// <summary>
		/// Watermark types start at 1, so a default-initialized value of 0 matches neither member.
		/// </summary>
		WATERMAEK_TYPE_TEXT = 1,
		WATERMAEK_TYPE_IMAGE = 2,
	}

	/// <summary>
	/// 输出图片DPI分辨率枚举
	/// </summary>
	public enum IMAGEDPI
	{
		IMAGE_DPI_72 = 72,
		IMAGE_DPI_96 = 96,
		IMAGE_DPI_100 = 100,
		IMAGE_DPI_150 = 150,
	}

}

#pragma warning restore 1591
