/*
 * Checks that moving a selected block of rows up or down reorders the service's row list and the
 * static pre-info list together, and how GetConsecutiveIndex reports a selection. MakeRows resets
 * the shared static list, so each check builds its rows through it first.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PLMusicFileCollecter.Tests
{
    public class MusicFileInfoServiceTests
    {
        // Rows as MainWindow builds them from the pre-infos: same order, Order = index.
        private static MusicFileInfoService MakeRows(params bool[] selected)
        {
            var service = new MusicFileInfoService();
            // The list is static and shared by every service, so replacing it keeps rows from
            // earlier calls out.
            MusicFileInfoService.MusicFilePreInfos = new List<MusicFilePreInfo>();
            for (int i = 0; i < selected.Length; i++)
            {
                string name = $"{i + 1}.mp3";
                MusicFileInfoService.MusicFilePreInfos.Add(new MusicFilePreInfo { IndexNum = i + 1, IndexStr = (i + 1).ToString(), SourceFile = name, Order = i });
                service.MusicFileInfos.Add(new MusicFileInfo(true, i + 1, (i + 1).ToString(), @"C:\", name, ".mp3", "1 KB", "", "", "", true, selected[i]));
            }
            return service;
        }

        private static void AssertOrder(MusicFileInfoService service, params string[] files)
        {
            Assert.Equal(files, service.MusicFileInfos.Select(info => info.SourceFile));
            Assert.Equal(files, MusicFileInfoService.MusicFilePreInfos.Select(info => info.SourceFile));
            // Order is renumbered 0 to n-1 after each move; it does not travel with its file.
            Assert.Equal(Enumerable.Range(0, files.Length), MusicFileInfoService.MusicFilePreInfos.Select(info => info.Order));
        }

        [Fact]
        public void SelectedBlockMovesUpAndDownInBothLists()
        {
            var service = MakeRows(false, true, true, false);

            // The tuple reads as (found, start, count): rows 1 and 2 give start 1 and count 2.
            Assert.Equal((true, 1, 2), service.GetConsecutiveIndex());
            // Moving the two-row block at 1 up one place turns 1,2,3,4 into 2,3,1,4.
            service.MoveUpRows(1, 2);
            AssertOrder(service, "2.mp3", "3.mp3", "1.mp3", "4.mp3");
            Assert.Equal((true, 0, 2), service.GetConsecutiveIndex());

            // This first move restores 1,2,3,4, and the next shifts the block at 1 down, giving
            // 1,4,2,3.
            service.MoveDownRows(0, 2);
            service.MoveDownRows(1, 2);
            AssertOrder(service, "1.mp3", "4.mp3", "2.mp3", "3.mp3");
            // The index stays with its file.
            Assert.Equal(new[] { 1, 4, 2, 3 }, MusicFileInfoService.MusicFilePreInfos.Select(info => info.IndexNum));
            Assert.Equal((true, 2, 2), service.GetConsecutiveIndex());

            // A split selection is no block, and no selection is none at all.
            Assert.Equal((true, 0, 0), MakeRows(true, false, true).GetConsecutiveIndex());
            Assert.Equal((false, 0, 0), MakeRows(false, false, false).GetConsecutiveIndex());
        }
    }
}
