/*
 * Bitmap utilities: copying a region, scaling opacity, recoloring pixels while keeping their
 * alpha, integer convolution, cached Gaussian kernels, drop shadows for text and images,
 * channel-wise lightening and darkening, alignment-to-flags mapping, and hex color text in both
 * directions. The shadow methods chain the others: they draw into a padded offscreen 32bpp bitmap,
 * blur it with ApplyConvolution using a kernel from CreateGaussianKernel, draw the blur with alpha
 * scaled through a color matrix, then draw the real content on top. Shared static state is the
 * kernel cache, the identity color matrix and a clamp lookup table filled by the static
 * constructor before any method runs. ConvolutionKernel carries integer weights plus the divisor,
 * offset and second-pass flag that ApplyConvolution reads.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CodeSmith.Engine.Licensing;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// A set of utilities for manipulating and examining
	/// <see cref="System.Drawing.Bitmap"/> objects.
	/// </summary>
	internal sealed class ImageTools
	{
		#region Private Static Fields
		/// <summary>
		/// Maps a boxed float radius to the boxed ConvolutionKernel built for it;
		/// CreateGaussianKernel reads it outside its lock and writes it only inside the lock.
		/// </summary>
		private static System.Collections.Specialized.HybridDictionary kernelCache = new System.Collections.Specialized.HybridDictionary(64);

		/// <summary>
		/// 5×5 identity that each opacity draw turns into a ColorMatrix, changing only entry [3,3]
		/// of that ColorMatrix so alpha alone is scaled.
		/// </summary>
		private static float[][] identityMatrix = new float[][]
		{
			new float[] {1f, 0f, 0f, 0f, 0f},
			new float[] {0f, 1f, 0f, 0f, 0f},
			new float[] {0f, 0f, 1f, 0f, 0f},
			new float[] {0f, 0f, 0f, 1f, 0f},
			new float[] {0f, 0f, 0f, 0f, 1f}
		};

		/// <summary>
		/// Lookup that turns an unclamped channel value into a byte without branching; see the
		/// static constructor for its layout.
		/// </summary>
		private static readonly byte[] clampTable;
		#endregion

		#region Private Constructors
		/// <summary>
		/// No instances are made; every member is used through the type.
		/// </summary>
		private ImageTools()
		{
		}

		/// <summary>
		/// Initializes the <see cref="ImageTools"/> class.
		/// </summary>
		static ImageTools()
		{
			clampTable = new byte[768];
			for (int i = 0; i < 768; i++)
			{
				// Entry i holds i − 255 limited to 0..255: entries 0..255 give 0, 256..510 give
				// 1..255, the rest give 255. A pointer placed at entry 255 therefore yields
				// clamp[v] = v clamped, for v from −255 to 512.
				int value = i - 255;
				clampTable[i] = (byte) ((value < 0) ? 0 : ((value > 255) ? 255 : value));
			}
		}
		#endregion

		#region Public Static Methods

		/// <summary>
		/// Returns a new bitmap with the pixels of bounds; the caller owns and must dispose it.
		/// </summary>
		public static Bitmap Clone(Bitmap source, Rectangle bounds, PixelFormat pixelFormat)
		{
			// When bounds covers the whole source, a plain full copy is returned and pixelFormat
			// is not applied.
			if (bounds.X == 0 && bounds.Y == 0 && bounds.Width == source.Width && bounds.Height == source.Height)
			{
				return source.Clone() as Bitmap;
			}
			Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, pixelFormat);
			// Only the drawing is guarded: a failure in the Bitmap constructor propagates, while a
			// failure here, such as Graphics.FromImage refusing an indexed pixelFormat, disposes
			// the new bitmap and returns null instead of throwing.
			try
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.DrawImage(source, new Rectangle(0, 0, bounds.Width, bounds.Height), bounds, GraphicsUnit.Pixel);
				}
			}
			catch
			{
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
				bitmap = null;
			}
			return bitmap;
		}
		/// <summary>
		/// Sets the alpha transparency of an image
		/// </summary>
		public static Bitmap SetOpacity(Image image, int alpha)
		{
			// Output is always 32bpp ARGB at the image's size, whatever the input format.
			Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
			ColorMatrix colorMatrix = new ColorMatrix(identityMatrix);
			using (ImageAttributes imageAttributes = new ImageAttributes())
			{
				// Matrix entry [3,3] multiplies every source alpha: alpha 128 gives factor 0.502,
				// so an opaque pixel ends near 128 and a pixel at 100 near 50.
				colorMatrix[3, 3] = (float) alpha / 255f;
				imageAttributes.ClearColorMatrix();
				imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				using (Graphics graphics = Graphics.FromImage(result))
				{
					graphics.DrawImage(image, new Rectangle(0, 0, result.Width, result.Height), 0, 0, result.Width, result.Height, GraphicsUnit.Pixel, imageAttributes);
					// Returning inside the using still disposes the Graphics; the caller owns the
					// returned bitmap.
					return result;
				}
			}
		}

		/// <summary>
		/// Writes the RGB of color into every pixel and keeps only the source alpha bits that are
		/// also set in color.A.
		/// </summary>
		public unsafe static Bitmap ApplyColorOverlay(Bitmap source, Color color, bool createCopy)
		{
			Bitmap result = null;
			BitmapData sourceData = null;
			BitmapData resultData = null;
			try
			{
				// With createCopy a new 32bpp bitmap receives the output; otherwise source is
				// locked read-write and rewritten in place, result stays null and the method
				// returns null, so the caller must read source.
				if (createCopy)
				{
					result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
					sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					resultData = result.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				}
				else
				{
					sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
					resultData = sourceData;
				}
				IntPtr scan = sourceData.Scan0;
				int* src = (int*) scan.ToPointer();
				scan = resultData.Scan0;
				int* dst = (int*) scan.ToPointer();
				// Stride and padding are counted in ints, one per 32bpp pixel; padding is the
				// number of ints to skip at each row end.
				int stride = sourceData.Stride >> 2;
				int padding = stride - source.Width;
				// Packed as 0x00RRGGBB, the layout a Format32bppArgb pixel has when read as an int
				// on a little-endian machine.
				int rgb = (color.R << 16) | (color.G << 8) | color.B;
				// Alpha is kept by bitwise AND, not multiplied: color.A 0x80 keeps source alpha
				// 0xFF as 0x80 and turns 0x7F into 0; with A = 255 source alpha passes whole.
				int alphaMask = ((color.A == byte.MaxValue) ? (-16777216) : (color.A << 24));
				int width = source.Width;
				int height = source.Height;
				for (int y = 0; y < height; y++)
				{
					// src and dst move together pixel by pixel; in place mode they point to the
					// same memory, so each pixel is read before it is overwritten.
					for (int x = 0; x < width; x++)
					{
						*dst = ((*src & alphaMask) | rgb);
						src++;
						dst++;
					}
					src += padding;
					dst += padding;
				}
			}
			catch (Exception)
			{
				// Only the copy is unlocked and disposed here; clearing resultData keeps finally
				// from unlocking it a second time before the exception is rethrown.
				if (result != null)
				{
					if (resultData != null)
					{
						result.UnlockBits(resultData);
						resultData = null;
					}
					if (createCopy)
					{
						result.Dispose();
					}
				}
				throw;
			}
			finally
			{
				if (sourceData != null)
				{
					source.UnlockBits(sourceData);
				}
				// The result != null check matters in place, where resultData is the same lock as
				// sourceData and finally must unlock it only once.
				if (resultData != null && result != null)
				{
					result.UnlockBits(resultData);
				}
			}
			return result;
		}

		/// <summary>
		/// Each output channel is the kernel-weighted sum of the neighbours, divided by a weight
		/// total and shifted by kernel.Offset, then clamped to 0..255. The divisor starts at
		/// kernel.Factor and loses the weight of every position that falls outside the image, so
		/// edges are renormalised rather than darkened.
		/// </summary>
		public unsafe static Bitmap ApplyConvolution(Bitmap source, ConvolutionKernel kernel)
		{
			Bitmap result = null;
			Bitmap intermediate = null;
			BitmapData sourceData = null;
			BitmapData resultData = null;
			try
			{
				result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);

				sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				resultData = result.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				int kernelWidth = kernel.Width;
				int kernelHeight = kernel.Height;
				int halfWidth = kernelWidth >> 1;
				int halfHeight = kernelHeight >> 1;
				int kx = 0;
				int ky = 0;
				int height = source.Height;
				int width = source.Width;
				// Bytes of padding at the end of each row, zero whenever stride equals width × 4.
				int rowPadding = sourceData.Stride - (source.Width << 2);
				int rowPaddingInts = rowPadding >> 2;
				// offsets[i, j] is the byte distance from the current pixel to kernel cell (i, j),
				// so neighbours are read relative to the moving src pointer.
				int[,] offsets = BuildOffsetTable(kernel, sourceData.Stride);
				int[,] transposedOffsets = null;
				int factor = kernel.Factor;
				int offset = kernel.Offset;
				if (kernel.IsSymmetrical)
				{
					transposedOffsets = BuildTransposedOffsetTable(kernel, sourceData.Stride);
				}
				// Weights and offsets are copied into jagged rows indexed [ky][kx] so the inner
				// loop reads plain arrays.
				int[][] weightRows = new int[kernelHeight][];
				for (int i = 0; i < kernelHeight; i++)
				{
					int[] row = new int[kernelWidth];
					for (int j = 0; j < kernelWidth; j++)
					{
						row[j] = kernel.Weights[j, i];
					}
					weightRows[i] = row;
				}
				int[][] offsetRows = new int[kernelHeight][];
				for (int k = 0; k < kernelHeight; k++)
				{
					int[] row = new int[kernelWidth];
					for (int l = 0; l < kernelWidth; l++)
					{
						row[l] = offsets[l, k];
					}
					offsetRows[k] = row;
				}
				// Pinning entry 255 lets clamp[v] read earlier entries for negative v, giving the
				// clamped lookup described at the table.
				fixed (byte* clamp = &clampTable[255])
				{
					IntPtr scan = sourceData.Scan0;
					byte* src = (byte*) scan.ToPointer();
					scan = resultData.Scan0;
					byte* dst = (byte*) scan.ToPointer();
					int* srcPixel = (int*) src;
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							int red = 0;
							int green = 0;
							int blue = 0;
							int alpha = 0;
							// colorWeight and alphaWeight start at Factor; for a Gaussian kernel
							// Factor is the weight sum, so they end as the total weight of the
							// pixels that actually contributed.
							int colorWeight = factor;
							int alphaWeight = factor;
							ky = 0;
							while (ky < kernelHeight)
							{
								int[] weights = weightRows[ky];
								int row = y - halfHeight + ky;
								if (row >= 0 && row < height)
								{
									int[] rowOffsets = offsetRows[ky];
									int left = x - halfWidth;
									kx = 0;
									while (kx < kernelWidth)
									{
										int pixelOffset = rowOffsets[kx];
										int weight = weights[kx];
										int column = left + kx;
										if (column >= 0 && column < width)
										{
											// A neighbour whose four bytes are all zero adds
											// nothing to any sum and removes its weight from the
											// color divisor only. Color is therefore averaged over
											// visible pixels, while alpha still averages in the
											// zero, so the edges of a shadow fade in alpha without
											// darkening in color.
											if (srcPixel[pixelOffset >> 2] == 0)
											{
												colorWeight -= weight;
											}
											else
											{
												blue += src[pixelOffset] * weight;
												green += src[pixelOffset + 1] * weight;
												red += src[pixelOffset + 2] * weight;
												alpha += src[pixelOffset + 3] * weight;
											}
										}
										else
										{
											// Smooth at the corner pixel (0,0): five of nine cells
											// fall outside, both divisors become 9 − 5 = 4, and
											// the result is the mean of the four pixels in the
											// image.
											colorWeight -= weight;
											alphaWeight -= weight;
										}
										kx++;
									}
								}
								else
								{
									// The whole kernel row lies above or below the image, so all
									// of its weights leave both divisors.
									kx = 0;
									while (kx < kernelWidth)
									{
										int weight = weights[kx];
										colorWeight -= weight;
										alphaWeight -= weight;
										kx++;
									}
								}
								ky++;
							}
							// A floor of 1 avoids division by zero when weights cancel, as with
							// EdgeDetect whose weights sum to 0.
							if (colorWeight < 1)
							{
								colorWeight = 1;
							}
							if (alphaWeight < 1)
							{
								alphaWeight = 1;
							}
							// Example: Sharpen on a flat area of value 100 sums 100 × 3 = 300;
							// divided by 3 plus offset 0 gives 100 unchanged.
							blue = blue / colorWeight + offset;
							green = green / colorWeight + offset;
							red = red / colorWeight + offset;
							alpha = alpha / alphaWeight + offset;
							*dst = clamp[Math.Max(-255, Math.Min(510, blue))];
							dst[1] = clamp[Math.Max(-255, Math.Min(510, green))];
							dst[2] = clamp[Math.Max(-255, Math.Min(510, red))];
							dst[3] = clamp[Math.Max(-255, Math.Min(510, alpha))];
							src += 4;
							dst += 4;
							srcPixel++;
						}
						// Skipping the row padding keeps the pointers aligned at the next row's
						// first pixel.
						srcPixel += rowPaddingInts;
						src += rowPadding;
						dst += rowPadding;
					}
					// Second pass: for an N×1 kernel, such as CreateGaussianKernel returns, the
					// first pass blurred horizontally and this pass applies the same weights
					// vertically to its output.
					if (kernel.IsSymmetrical)
					{
						source.UnlockBits(sourceData);
						intermediate = result;
						result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
						// The first output, still locked, becomes the input; its lock is released
						// in finally through intermediate.
						sourceData = resultData;
						resultData = result.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
						IntPtr scan2 = sourceData.Scan0;
						src = (byte*) scan2.ToPointer();
						scan2 = resultData.Scan0;
						dst = (byte*) scan2.ToPointer();
						srcPixel = (int*) src;
						// Rows now hold vertical byte distances from the transposed table, so kx
						// steps down a column instead of across a row.
						offsetRows = new int[kernelHeight][];
						for (int i = 0; i < kernelHeight; i++)
						{
							int[] columnOffsets = new int[kernelWidth];
							for (int j = 0; j < kernelWidth; j++)
							{
								columnOffsets[j] = transposedOffsets[i, j];
							}
							offsetRows[i] = columnOffsets;
						}
						weightRows = new int[kernelWidth][];
						for (int i = 0; i < kernelHeight; i++)
						{
							int[] columnWeights = new int[kernelWidth];
							for (int j = 0; j < kernelWidth; j++)
							{
								columnWeights[j] = kernel.Weights[j, i];
							}
							weightRows[i] = columnWeights;
						}
						for (int y = 0; y < height; y++)
						{
							// Axes are swapped: the vertical reach comes from the kernel width and
							// the horizontal reach from its height.
							int top = y - halfWidth;
							for (int x = 0; x < width; x++)
							{
								int red = 0;
								int green = 0;
								int blue = 0;
								int alpha = 0;
								int colorWeight = factor;
								int alphaWeight = factor;
								int left = x - halfHeight;
								ky = 0;
								while (ky < kernelHeight)
								{
									int[] weights = weightRows[ky];
									int column = left + ky;
									if (column >= 0 && column < width)
									{
										int[] columnOffsets = offsetRows[ky];
										kx = 0;
										while (kx < kernelWidth)
										{
											int pixelOffset = columnOffsets[kx];
											int weight = weights[kx];
											int row = top + kx;
											if (row >= 0 && row < height)
											{
												if (srcPixel[pixelOffset >> 2] == 0)
												{
													colorWeight -= weight;
												}
												else
												{
													blue += src[pixelOffset] * weight;
													green += src[pixelOffset + 1] * weight;
													red += src[pixelOffset + 2] * weight;
													alpha += src[pixelOffset + 3] * weight;
												}
											}
											else
											{
												colorWeight -= weight;
												alphaWeight -= weight;
											}
											kx++;
										}
									}
									else
									{
										kx = 0;
										while (kx < kernelWidth)
										{
											int weight = weights[kx];
											colorWeight -= weight;
											alphaWeight -= weight;
											kx++;
										}
									}
									ky++;
								}
								if (colorWeight < 1)
								{
									colorWeight = 1;
								}
								if (alphaWeight < 1)
								{
									alphaWeight = 1;
								}
								blue = blue / colorWeight + offset;
								green = green / colorWeight + offset;
								red = red / colorWeight + offset;
								alpha = alpha / alphaWeight + offset;
								*dst = clamp[Math.Max(-255, Math.Min(510, blue))];
								dst[1] = clamp[Math.Max(-255, Math.Min(510, green))];
								dst[2] = clamp[Math.Max(-255, Math.Min(510, red))];
								dst[3] = clamp[Math.Max(-255, Math.Min(510, alpha))];
								src += 4;
								dst += 4;
								srcPixel++;
							}
							srcPixel += rowPaddingInts;
							src += rowPadding;
							dst += rowPadding;
						}
					}
				}
			}
			catch (Exception)
			{
				// On failure the result is unlocked and disposed and the exception rethrown, so no
				// partly filled bitmap reaches the caller.
				if (result != null)
				{
					if (resultData != null)
					{
						result.UnlockBits(resultData);
						resultData = null;
					}
					result.Dispose();
				}
				throw;
			}
			finally
			{
				if (sourceData != null)
				{
					// After a second pass sourceData belongs to the intermediate bitmap, which is
					// unlocked and disposed here; source itself was unlocked before that pass.
					if (intermediate == null)
					{
						source.UnlockBits(sourceData);
					}
					else
					{
						intermediate.UnlockBits(sourceData);
						intermediate.Dispose();
					}
				}
				if (resultData != null)
				{
					result.UnlockBits(resultData);
				}
			}
			return result;
		}

		/// <summary>
		/// Adds and saturates at 255, e.g. 250 + 10 gives 255.
		/// </summary>
		private static byte AddClamped(int value, int amount)
		{
			uint sum = (uint) (value + amount);
			if (sum > 255u)
			{
				return byte.MaxValue;
			}
			return (byte) sum;
		}

		/// <summary>
		/// Example 3×3 with stride 400: cell (0,0) is one row up and one pixel left, −400 − 4 =
		/// −404 bytes from the centre.
		/// </summary>
		private static int[,] BuildOffsetTable(ConvolutionKernel kernel, int stride)
		{
			int width = kernel.Width;
			int height = kernel.Height;
			int[,] array = new int[width, height];
			int halfWidth = width >> 1;
			int halfHeight = height >> 1;
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					array[i, j] = (j - halfHeight) * stride + ((i - halfWidth) << 2);
				}
			}
			return array;
		}

		/// <summary>
		/// Same formula with width and height exchanged, so for an N×1 kernel cell (0, j) gets (j −
		/// N/2) × stride, a vertical offset.
		/// </summary>
		private static int[,] BuildTransposedOffsetTable(ConvolutionKernel kernel, int stride)
		{
			int width = kernel.Height;
			int height = kernel.Width;
			int[,] array = new int[width, height];
			int halfWidth = width >> 1;
			int halfHeight = height >> 1;
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					array[i, j] = (j - halfHeight) * stride + ((i - halfWidth) << 2);
				}
			}
			return array;
		}

		/// <summary>
		/// Returns a one-row kernel of size ceil(radius) made odd, with weight round(scale ·
		/// e^(−i²/2r)) at distance i and Factor equal to the weight sum, flagged for the second
		/// vertical pass.
		/// </summary>
		public static ConvolutionKernel CreateGaussianKernel(float radius)
		{
			// Equal float keys find the same entry; the check is repeated inside the lock so only
			// one kernel is stored per radius. Unboxing copies the struct, but the Weights array
			// stays shared with the cache.
			object cached = kernelCache[radius];
			if (cached != null)
			{
				return (ConvolutionKernel) cached;
			}
			lock (typeof(ImageTools))
			{
				cached = kernelCache[radius];
				if (cached == null)
				{
					int sum = 0;
					// Radius 4 gives 4, made 5 so there is a single centre cell.
					int size = (int) Math.Ceiling(radius);
					if ((size & 1) == 0)
					{
						size++;
					}
					int[,] weights = new int[size, 1];
					double twoRadius = 2f * radius;
					// Radius 3: size 3, scale = 10000 / (6π) ≈ 530.5, side weights round(530.5 ·
					// e^(−1/6)) = 449, centre 531, so weights 449, 531, 449 and factor 1429.
					double scale = 1.0 / (twoRadius * 3.1415926535897931) * 10000.0;
					int half = size >> 1;
					for (int i = 1; i <= half; i++)
					{
						int value = (int) Math.Round(scale * Math.Pow(2.7182818284590451, (double) (-(i * i)) / twoRadius));
						weights[i + half, 0] = value;
						weights[half - i, 0] = value;
						sum += value;
						sum += value;
					}
					int center = (int) Math.Round(scale * Math.Pow(2.7182818284590451, 0.0));
					weights[half, 0] = center;
					sum += center;
					// If every weight rounds to zero, factor 1 avoids dividing by zero; the scan
					// below then reaches size and no trim is done.
					if (sum == 0)
					{
						sum = 1;
					}
					int j = 0;
					while (j < size && weights[j, 0] == 0)
					{
						j++;
					}
					// The same count of zero weights is cut from both ends, keeping the row
					// centred; the sum is unchanged since only zeros are removed.
					if (j != 0 && j < size)
					{
						int[,] trimmed = new int[size - j - j, 1];
						for (int k = 0; k < size - j - j; k++)
						{
							trimmed[k, 0] = weights[k + j, 0];
						}
						weights = trimmed;
					}
					cached = new ConvolutionKernel(weights, sum, 0, true);
					kernelCache[radius] = cached;
				}
			}
			return (ConvolutionKernel) cached;
		}

		/// <summary>
		/// Draws a string with a drop-shadow
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="text"></param>
		/// <param name="font"></param>
		/// <param name="color"></param>
		/// <param name="rectangle"></param>
		/// <param name="dropShadow"></param>
		/// <param name="flags"></param>
		public static void DrawTextWithShadow(Graphics graphics, string text, Font font, Color color, Rectangle rectangle, DropShadow dropShadow, TextFormatFlags flags)
		{
			// Null or empty text draws nothing, not even a shadow; otherwise the text itself is
			// always drawn last, with or without a shadow.
			if (text != null && text.Length != 0)
			{
				if (dropShadow != null && dropShadow.Visible)
				{
					// Inset where the shadow text is placed, forced odd: Size 4 or 5 gives 3, Size
					// 6 gives 3.
					int margin = (int) ((float) dropShadow.Size / 2f);
					if ((margin & 1) == 0)
					{
						margin++;
					}
					int size = dropShadow.Size;
					int doubleSize = dropShadow.Size << 1;
					using (Bitmap bitmap = new Bitmap(rectangle.Width + size, rectangle.Height + doubleSize, PixelFormat.Format32bppArgb))
					{
						bitmap.MakeTransparent(Color.White);
						using (Graphics shadowGraphics = Graphics.FromImage(bitmap))
						{
							shadowGraphics.TextRenderingHint = graphics.TextRenderingHint;
							shadowGraphics.SmoothingMode = graphics.SmoothingMode;
							shadowGraphics.CompositingMode = graphics.CompositingMode;
							shadowGraphics.CompositingQuality = graphics.CompositingQuality;
							// The offscreen background is all-zero, so the blur takes its color
							// only from text pixels while alpha fades at the glyph edges.
							TextRenderer.DrawText(shadowGraphics, text, font, new Rectangle(margin, margin, rectangle.Width, rectangle.Height), dropShadow.Color, flags);
						}
						using (Bitmap shadow = ApplyConvolution(bitmap, CreateGaussianKernel((float) dropShadow.Size)))
						{
							ColorMatrix newColorMatrix = new ColorMatrix(identityMatrix);
							using (ImageAttributes imageAttributes = new ImageAttributes())
							{
								// Scales the blurred shadow's alpha by Opacity / 255, as in
								// SetOpacity.
								newColorMatrix[3, 3] = (float) dropShadow.Opacity / 255f;
								imageAttributes.ClearColorMatrix();
								imageAttributes.SetColorMatrix(newColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
								// Subtracting margin undoes the inset, so the shadow text lands at
								// the text position plus the shadow offset.
								graphics.DrawImage(shadow, new Rectangle(rectangle.X + dropShadow.OffsetX - margin, rectangle.Y + dropShadow.OffsetY - margin, shadow.Width, shadow.Height), 0, 0, shadow.Width, shadow.Height, GraphicsUnit.Pixel, imageAttributes);
							}
						}
					}
				}
				TextRenderer.DrawText(graphics, text, font, rectangle, color, flags);
			}
		}

		/// <summary>
		/// Adds amount to each channel and clamps to 0..255, alpha kept: (200, 100, 10) with 80
		/// gives (255, 180, 90); negative amounts darken.
		/// </summary>
		public static Color BrightenColor(Color color, int amount)
		{
			int r = color.R + amount * 1000 / 1000;
			int g = color.G + amount * 1000 / 1000;
			int b = color.B + amount * 1000 / 1000;
			return Color.FromArgb(color.A, (r > 255) ? 255 : ((r < 0) ? 0 : r), (g > 255) ? 255 : ((g < 0) ? 0 : g), (b > 255) ? 255 : ((b < 0) ? 0 : b));
		}

		/// <summary>
		/// Stretches each channel by 255 / (255 − amount); amount 255 divides by zero and throws
		/// DivideByZeroException.
		/// </summary>
		public static Color LightenColor(Color color, int amount)
		{
			int r = color.R;
			int g = color.G;
			int b = color.B;
			int red = LightenChannel(r, amount);
			int green = LightenChannel(g, amount);
			int blue = LightenChannel(b, amount);
			return Color.FromArgb(color.A, red, green, blue);
		}

		private static byte LightenChannel(int value, int amount)
		{
			// Amount 51: value 100 becomes 25500 / 204 = 125; results above 255 saturate.
			int result = value * 255 / (255 - amount);
			if (result > 255)
			{
				return byte.MaxValue;
			}
			return (byte) result;
		}

		public static Color DarkenColor(Color color, int amount)
		{
			int r = color.R;
			int g = color.G;
			int b = color.B;
			// Converted to the range that DarkenChannel divides by; amount 255 makes it 0 and
			// throws DivideByZeroException.
			amount = 255 - amount;
			int red = DarkenChannel(r, amount);
			int green = DarkenChannel(g, amount);
			int blue = DarkenChannel(b, amount);
			return Color.FromArgb(color.A, red, green, blue);
		}

		private static byte DarkenChannel(int value, int range)
		{
			// Range 204: value 200 gives 255 − 14025 / 204 = 255 − 68 = 187, value 0 gives −63,
			// floored to 0.
			int result = 255 - 255 * (255 - value) / range;
			if (result < 0)
			{
				return 0;
			}
			return (byte) result;
		}
		#endregion
		#region Test
		/// <summary>
		/// Draws a recolored, blurred copy of the image behind it, then the image at the
		/// rectangle's top-left corner; the rectangle's size is not used for scaling.
		/// </summary>
		public static void DrawImageWithShadow(Graphics graphics, Image image, DropShadow dropShadow, Rectangle rectangle)
		{
			if (image == null)
			{
				return;
			}
			if (dropShadow != null && dropShadow.Visible)
			{
				// A Size-wide border on each side leaves room for the blur to spread past the
				// image.
				using (Bitmap bitmap = new Bitmap(image.Width + dropShadow.Size * 2, image.Height + dropShadow.Size * 2, PixelFormat.Format32bppArgb))
				{
					using (Graphics shadowGraphics = Graphics.FromImage(bitmap))
					{
						shadowGraphics.DrawImage(image, dropShadow.Size, dropShadow.Size);
					}

					// In place mode, so the return value is null and the recolored pixels are read
					// from bitmap itself.
					ApplyColorOverlay(bitmap, dropShadow.Color, false);

					ColorMatrix newColorMatrix = new ColorMatrix(identityMatrix);
					using (ImageAttributes imageAttributes = new ImageAttributes())
					{
						newColorMatrix[3, 3] = (float)dropShadow.Opacity / 255f;
						imageAttributes.ClearColorMatrix();
						imageAttributes.SetColorMatrix(newColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

						using (Bitmap blurred = ApplyConvolution(bitmap, CreateGaussianKernel((float)dropShadow.Size)))
						{
							// Moving back by Size cancels the border offset, placing the shadow at
							// the image position plus the shadow offset.
							graphics.DrawImage(blurred, new Rectangle(rectangle.X - dropShadow.Size + dropShadow.OffsetX, rectangle.Y - dropShadow.Size + dropShadow.OffsetY, blurred.Width, blurred.Height), 0, 0, blurred.Width, blurred.Height, GraphicsUnit.Pixel, imageAttributes);
						}
					}
				}
			}
			graphics.DrawImage(image, rectangle.X, rectangle.Y);
		}

		public static TextFormatFlags ToTextFormatFlags(System.Drawing.ContentAlignment alignment, bool singleLine)
		{
			// NoClipping is always set; the line mode adds SingleLine or WordBreak.
			TextFormatFlags textFormatFlags = TextFormatFlags.NoClipping;
			if (singleLine)
			{
				textFormatFlags |= TextFormatFlags.SingleLine;
			}
			else
			{
				textFormatFlags |= TextFormatFlags.WordBreak;
			}
			switch (alignment)
			{
			case ContentAlignment.TopLeft:
				// Default adds no bits, leaving the left and top alignment that zero flags mean.
				textFormatFlags |= TextFormatFlags.Default;
				break;
			case ContentAlignment.TopCenter:
				textFormatFlags |= TextFormatFlags.HorizontalCenter;
				break;
			case ContentAlignment.TopRight:
				textFormatFlags |= TextFormatFlags.Right;
				break;
			case ContentAlignment.MiddleLeft:
				textFormatFlags |= TextFormatFlags.VerticalCenter;
				break;
			case ContentAlignment.MiddleCenter:
				textFormatFlags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
				break;
			case ContentAlignment.MiddleRight:
				textFormatFlags |= TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
				break;
			case ContentAlignment.BottomLeft:
				textFormatFlags |= TextFormatFlags.Bottom;
				break;
			case ContentAlignment.BottomRight:
				textFormatFlags |= TextFormatFlags.Bottom | TextFormatFlags.Right;
				break;
			case ContentAlignment.BottomCenter:
				textFormatFlags |= TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
				break;
			}
			return textFormatFlags;
		}

		public static string ToHexString(Color color)
		{
			// Known colors return their name, e.g. Color.Red gives "Red"; a FromArgb color is not
			// known even with the same value and gets hex.
			if (color.IsKnownColor)
			{
				return color.Name;
			}
			if (color.A == 255)
			{
				return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
			}
			// Alpha comes last: FromArgb(128, 255, 0, 0) gives "#FF000080", the order ParseColor
			// reads back.
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", new object[]
			{
				color.R,
				color.G,
				color.B,
				color.A
			});
		}

		public static Color ParseColor(string value)
		{
			if (value == null)
			{
				return Color.Empty;
			}
			// Needs at least six hex digits after '#', or Substring throws; alpha is read only
			// when the string is exactly nine characters long.
			if (value.StartsWith("#"))
			{
				int r = int.Parse(value.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
				int g = int.Parse(value.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
				int b = int.Parse(value.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
				int a = 255;
				if (value.Length == 9)
				{
					a = int.Parse(value.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
				}
				return Color.FromArgb(a, r, g, b);
			}
			// Text not starting with '#' is treated as a color name.
			return Color.FromName(value);
		}
		#endregion
	}

	#region Helper Structs
	/// <summary>
	/// Represents a matrix used in blurring, sharpening, or sketching a
	/// bitmap image.
	/// </summary>
	internal struct ConvolutionKernel
	{
		/// <summary>
		/// Weights are indexed [x, y], so in these literals each inner brace group is one column.
		/// </summary>
		public static readonly ConvolutionKernel Identity = new ConvolutionKernel(new int[3, 3]
		{
			{
				0,
				0,
				0
			},
			{
				0,
				1,
				0
			},
			{
				0,
				0,
				0
			}
		}, 1, 0);

		/// <summary>
		/// Nine ones over factor 9 give the plain mean of the neighbourhood.
		/// </summary>
		public static readonly ConvolutionKernel Smooth = new ConvolutionKernel(new int[3, 3]
		{
			{
				1,
				1,
				1
			},
			{
				1,
				1,
				1
			},
			{
				1,
				1,
				1
			}
		}, 9, 0);

		/// <summary>
		/// Weights sum to 11 − 8 = 3, matching the factor, so flat areas keep their value.
		/// </summary>
		public static readonly ConvolutionKernel Sharpen = new ConvolutionKernel(new int[3, 3]
		{
			{
				0,
				-2,
				0
			},
			{
				-2,
				11,
				-2
			},
			{
				0,
				-2,
				0
			}
		}, 3, 0);

		/// <summary>
		/// Offset 127 makes a zero response mid grey instead of black.
		/// </summary>
		public static readonly ConvolutionKernel EdgeDetect = new ConvolutionKernel(new int[3, 3]
		{
			{
				-1,
				0,
				-1
			},
			{
				0,
				4,
				0
			},
			{
				-1,
				0,
				-1
			}
		}, 1, 127);

		/// <summary>
		/// With [x, y] indexing the left column is +1 and the right −1, a horizontal emboss around
		/// mid grey.
		/// </summary>
		public static readonly ConvolutionKernel Emboss = new ConvolutionKernel(new int[3, 3]
		{
			{
				1,
				1,
				1
			},
			{
				0,
				0,
				0
			},
			{
				-1,
				-1,
				-1
			}
		}, 1, 127);

		/// <summary>
		/// First dimension is horizontal (Width), second vertical (Height).
		/// </summary>
		public readonly int[,] Weights;

		/// <summary>
		/// Starting divisor in ApplyConvolution, reduced by the weight of each position that does
		/// not contribute.
		/// </summary>
		public readonly int Factor;

		/// <summary>
		/// Added to each channel after division and before clamping.
		/// </summary>
		public readonly int Offset;

		public readonly int Width;

		public readonly int Height;

		/// <summary>
		/// When true ApplyConvolution runs a second, transposed pass over its own output.
		/// </summary>
		public readonly bool IsSymmetrical;

		public ConvolutionKernel(int[,] matrix, int factor, int offset)
		{
			Weights = matrix;
			Factor = factor;
			Offset = offset;
			// GetUpperBound returns the last index, so adding one gives the length of that
			// dimension.
			Width = matrix.GetUpperBound(0) + 1;
			Height = matrix.GetUpperBound(1) + 1;
			IsSymmetrical = false;
		}

		public ConvolutionKernel(int[,] matrix, int factor, int offset, bool isSymmetrical)
		{
			Weights = matrix;
			Factor = factor;
			Offset = offset;
			Width = matrix.GetUpperBound(0) + 1;
			Height = matrix.GetUpperBound(1) + 1;
			IsSymmetrical = isSymmetrical;
		}

		/// <summary>
		/// Copies the fields; the Weights array reference is assigned, so both kernels share one
		/// array.
		/// </summary>
		public ConvolutionKernel(ConvolutionKernel matrix)
		{
			Weights = matrix.Weights;
			Factor = matrix.Factor;
			Offset = matrix.Offset;
			Width = matrix.Width;
			Height = matrix.Height;
			IsSymmetrical = matrix.IsSymmetrical;
		}

		/// <summary>
		/// Clones this <see cref="ConvolutionKernel"/>
		/// </summary>
		public ConvolutionKernel Clone()
		{
			// Shares the Weights array with this kernel, as the copy constructor does.
			return new ConvolutionKernel(this);
		}
	}
	#endregion
}
