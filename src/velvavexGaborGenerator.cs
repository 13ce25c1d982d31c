/*
 * Draws a grey Gabor patch, a cosine grating under a circular Gaussian window, into a square
 * texture whose side is the diameter in millimetres times 5 pixels. Luminance swings around
 * mid-grey with the grating, and alpha follows the Gaussian, so the patch fades out toward its
 * edges.
 */
using UnityEngine;

public class velvavexGaborGenerator : MonoBehaviour
{
    [Header("Gabor参数")]
    private const float CONTRAST = 0.99f;
    private const float SPATIAL_FREQUENCY = 0.15f;
    private const float PHASE = 0f;
    private const float ORIENTATION = 0f;

    [Header("像素转换参数")]
    private const float MM_TO_PIXEL = 5f;

    public static Texture2D GenerateGaborTexture(float diameterMM)
    {
        // 20 mm gives 100 px, sigma 15 px and a stripe period of about 6.7 px at 0.15 cycles per
        // pixel; sides below 8 px are raised to 8.
        int textureSize = Mathf.RoundToInt(diameterMM * MM_TO_PIXEL);
        textureSize = Mathf.Max(8, textureSize);

        Texture2D texture = new Texture2D(textureSize, textureSize);
        texture.filterMode = FilterMode.Bilinear;

        float sigma = textureSize / 2f * 0.3f;
        float sigmaSquared2 = 2f * sigma * sigma;

        float centerX = textureSize / 2f;
        float centerY = textureSize / 2f;

        float cosTheta = Mathf.Cos(ORIENTATION);
        float sinTheta = Mathf.Sin(ORIENTATION);

        Color[] pixels = new Color[textureSize * textureSize];

        for (int y = 0; y < textureSize; y++)
        {
            for (int x = 0; x < textureSize; x++)
            {
                float xCentered = x - centerX;
                float yCentered = y - centerY;

                float rotatedX = xCentered * cosTheta + yCentered * sinTheta;

                float envelope = Mathf.Exp(-(xCentered * xCentered + yCentered * yCentered) / sigmaSquared2);

                float sinusoid = Mathf.Cos(2 * Mathf.PI * SPATIAL_FREQUENCY * rotatedX + PHASE);

                float gaborValue = CONTRAST * envelope * sinusoid;

                // Maps the signed value, which lies between about -0.99 and 0.99, onto 0 to 1
                // around 0.5.
                float luminance = 0.5f + 0.5f * gaborValue;
                luminance = Mathf.Clamp01(luminance);

                float alpha = envelope;

                // Row-major index, the order SetPixels expects; Apply then uploads the pixels.
                pixels[y * textureSize + x] = new Color(luminance, luminance, luminance, alpha);
            }
        }

        texture.SetPixels(pixels);
        texture.Apply();

        return texture;
    }

    public static Texture2D[] GenerateGaborRow(float diameterMM, float offsetMM = 0f)
    {
        // Six separately generated textures of the same size.
        Texture2D[] textures = new Texture2D[6];

        for (int i = 0; i < 6; i++)
        {
            textures[i] = GenerateGaborTexture(diameterMM);
        }

        return textures;
    }

    /// <summary>
    /// MMToPixel and PixelToMM are inverses at 5 pixels per millimetre.
    /// </summary>
    public static float MMToPixel(float mm)
    {
        return mm * MM_TO_PIXEL;
    }

    public static float PixelToMM(float pixel)
    {
        return pixel / MM_TO_PIXEL;
    }
}
