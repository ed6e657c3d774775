/*
 * Checks the parsing of ffprobe text against fixed reports: an MP3 with a JPEG cover, a FLAC
 * without pictures, an AAC .m4a, and an MP4 with a real video stream. One fact runs
 * GetMusicFormat, GetPicVideoFormat and GetAudioInfo on each report, plus the empty text that
 * GetProfileText returns when ffprobe fails.
 */
using Xunit;

namespace PLMusicFileCollecter.Tests
{
    public class FFmpegServiceTests
    {
        // ffprobe -hide_banner output (standard error), captured once from real files.
        private const string Mp3WithCover = """
            [mjpeg @ 0xaaaaecada400] EOI missing, emulating
            Input #0, mp3, from 'cover.mp3':
              Metadata:
                title           : Song
                encoder         : Lavf59.27.100
              Duration: 00:00:03.03, start: 0.025056, bitrate: 129 kb/s
              Stream #0:0: Audio: mp3, 44100 Hz, stereo, fltp, 128 kb/s
                Metadata:
                  encoder         : Lavc59.37
              Stream #0:1: Video: mjpeg (Baseline), yuvj420p(pc, bt470bg/unknown/unknown), 64x64 [SAR 1:1 DAR 1:1], 90k tbr, 90k tbn (attached pic)
                Metadata:
                  comment         : Other
            """;

        /// <summary>
        /// The report has no video stream and no bitrate on the stream line, so the file bitrate of
        /// 121 kb/s is expected.
        /// </summary>
        private const string Flac = """
            Input #0, flac, from 'a.flac':
              Metadata:
                encoder         : Lavf59.27.100
              Duration: 00:00:03.00, start: 0.000000, bitrate: 121 kb/s
              Stream #0:0: Audio: flac, 44100 Hz, stereo, s16
            """;

        /// <summary>
        /// The stream id "[0x1](und)" sits between the stream number and ": Audio:", and the lazy
        /// part of the regex must skip it.
        /// </summary>
        private const string M4a = """
            Input #0, mov,mp4,m4a,3gp,3g2,mj2, from 'a.m4a':
              Metadata:
                major_brand     : M4A 
                minor_version   : 512
                compatible_brands: M4A isomiso2
                encoder         : Lavf59.27.100
              Duration: 00:00:03.00, start: 0.000000, bitrate: 132 kb/s
              Stream #0:0[0x1](und): Audio: aac (LC) (mp4a / 0x6134706D), 44100 Hz, stereo, fltp, 128 kb/s (default)
                Metadata:
                  handler_name    : SoundHandler
                  vendor_id       : [0][0][0][0]
            """;

        /// <summary>
        /// The video line comes first and has no "(attached pic)", and the only audio stream is
        /// #0:1.
        /// </summary>
        private const string Mp4Video = """
            Input #0, mov,mp4,m4a,3gp,3g2,mj2, from 'v.mp4':
              Metadata:
                major_brand     : isom
                minor_version   : 512
                compatible_brands: isomiso2mp41
                encoder         : Lavf59.27.100
              Duration: 00:00:03.00, start: 0.000000, bitrate: 299 kb/s
              Stream #0:0[0x1](und): Video: mpeg4 (Simple Profile) (mp4v / 0x7634706D), yuv420p, 160x120 [SAR 1:1 DAR 4:3], 219 kb/s, 25 fps, 25 tbr, 12800 tbn (default)
                Metadata:
                  handler_name    : VideoHandler
                  vendor_id       : [0][0][0][0]
                  encoder         : Lavc59.37.100 mpeg4
              Stream #0:1[0x2](und): Audio: aac (LC) (mp4a / 0x6134706D), 44100 Hz, mono, fltp, 69 kb/s (default)
                Metadata:
                  handler_name    : SoundHandler
                  vendor_id       : [0][0][0][0]
            """;

        [Fact]
        public void ProfileTextGivesFormatPictureAndPropertyLine()
        {
            // ProcessService hands on the text with Windows line ends there.
            string m4a = M4a.Replace("\n", "\r\n");

            // The mp3 report starts with a decoder warning line; the audio stream below it must
            // still be found.
            Assert.Equal(MusicFormat.MP3, FFmpegService.GetMusicFormat(Mp3WithCover));
            Assert.Equal(MusicFormat.FLAC, FFmpegService.GetMusicFormat(Flac));
            Assert.Equal(MusicFormat.AAC, FFmpegService.GetMusicFormat(m4a));
            // The audio stream does not have to be the first stream.
            Assert.Equal(MusicFormat.AAC, FFmpegService.GetMusicFormat(Mp4Video));
            Assert.Equal(MusicFormat.NONE, FFmpegService.GetMusicFormat(string.Empty));

            Assert.Equal((PicVideoStatus.ContainsPic, PicFormat.Jpg), FFmpegService.GetPicVideoFormat(Mp3WithCover, MusicFormat.MP3));
            Assert.Equal((PicVideoStatus.ContainsNoPic, PicFormat.None), FFmpegService.GetPicVideoFormat(Flac, MusicFormat.FLAC));
            // A real video stream is reported as Video without checking for a picture.
            Assert.Equal((PicVideoStatus.Video, PicFormat.None), FFmpegService.GetPicVideoFormat(Mp4Video, MusicFormat.AAC));
            Assert.Equal((PicVideoStatus.Error, PicFormat.None), FFmpegService.GetPicVideoFormat(string.Empty, MusicFormat.NONE));

            // 128 kb/s comes from the stream line rather than the file's 129 kb/s, and fltp is
            // left out.
            Assert.Equal("mp3, 44100 Hz, stereo, 128 kb/s, 00:00:03.03", FFmpegService.GetAudioInfo(Mp3WithCover));
            // FLAC gives the bitrate of the whole file only.
            Assert.Equal("flac, 44100 Hz, stereo, 121 kb/s, 00:00:03.00", FFmpegService.GetAudioInfo(Flac));
            // With Windows line ends, both the trailing \r and the "(default)" suffix must be cut
            // from the bitrate.
            Assert.Equal("aac, 44100 Hz, stereo, 128 kb/s, 00:00:03.00", FFmpegService.GetAudioInfo(m4a));
            // mono and 69 kb/s show that the first Audio line is read, not the video line's 219
            // kb/s.
            Assert.Equal("aac, 44100 Hz, mono, 69 kb/s, 00:00:03.00", FFmpegService.GetAudioInfo(Mp4Video));
            Assert.Equal(string.Empty, FFmpegService.GetAudioInfo(string.Empty));
        }
    }
}
