/*
 * Builds clip-pack folders on disk and runs them through the Workshop options: the terms modal,
 * folder checks, uploading and updating a pack, and subscribed packs supplying a game's clips.
 * Pack writes a folder whose shape each case varies. AddNew reaches the add-pack screen with the
 * terms accepted, and the "pick" command answers the file browser with a folder. The installed
 * item's folder is read back to check an update.
 */
using System.IO;
using Xunit;

public class WorkshopTests : StartTest
{
    /// <summary>
    /// Each instance gets its own packs folder, so names such as "good" do not clash.
    /// </summary>
    private readonly string _packs = Directory.CreateTempSubdirectory("packs").FullName;

    // A pack folder: clips copied from the game's own, subtitles with or without their dub part, thumbnails, a preview.
    private string Pack(string name, int clips = 5, int srts = 5, bool dub = true, int previewBytes = 0, bool subtitles = true)
    {
        string folder = Path.Combine(_packs, name);
        // Every clip is a copy of one game clip, and pack file names keep its "-m-1.50-4.0" tail.
        string clip = Path.Combine(UnityEngine.Application.streamingAssetsPath, "VideoClips", "DesertRoad_0_12_40-m-1.50-4.0.mp4");
        Directory.CreateDirectory(Path.Combine(folder, "VideoClips"));
        Directory.CreateDirectory(Path.Combine(folder, "Thumbnails"));
        if (subtitles)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Subtitles"));
        }
        for (int i = 1; i <= clips; i++)
        {
            File.Copy(clip, Path.Combine(folder, "VideoClips", $"Pack{i}-m-1.50-4.0.mp4"));
            // A fixed byte array is written as each thumbnail.
            File.WriteAllBytes(Path.Combine(folder, "Thumbnails", $"Pack{i}-m-1.50-4.0.jpg"),
                new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, 0, 72, 0, 128, 3, 1, 34, 0, 2, 17, 1, 3, 17, 1, 0xFF, 0xD9, 0, 0, 0 });
        }
        // srts can be lower than clips, which leaves the last clips with no subtitle file.
        for (int i = 1; i <= srts; i++)
        {
            // Two cues: a line of the clip, then the dub cue, which is the "[male_dub]" marker or,
            // when dub is false, plain text.
            File.WriteAllText(Path.Combine(folder, "Subtitles", $"Pack{i}-m-1.50-4.0.srt"),
                $"1\n00:00:00,200 --> 00:00:01,400\nPack line {i}.\n\n2\n00:00:01,500 --> 00:00:04,000\n{(dub ? "[male_dub]" : "No dub.")}\n");
        }
        if (previewBytes > 0)
        {
            // Writes previewBytes zero bytes; 1000000 is refused as too big.
            File.WriteAllBytes(Path.Combine(folder, "preview.jpg"), new byte[previewBytes]);
        }
        return folder;
    }

    private void OpenOptions(params string[] then)
    {
        Title();
        Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 2");
        Type(then);
    }

    private void AddNew(params string[] then)
    {
        // Accepts the terms first, since each visit to add a pack asks until they are accepted.
        OpenOptions("call OptionsMenu ShowWorkshopMenu", "wait 1", "call OptionsMenuWorkshop AddClipPackSelected", "wait 1",
            "call WorkshopTermsModal AcceptTerms", "wait 1");
        Type(then);
    }

    [Fact]
    public void TermsModalShowsUntilAccepted()
    {
        OpenOptions("call OptionsMenu ShowWorkshopMenu", "wait 1", "call OptionsMenuWorkshop AddClipPackSelected", "wait 1");
        Assert.Contains("workshopTermsModal/menuGroup/AcceptTerms", Program.Screen());

        // Closing the modal without accepting brings it back on the next visit.
        Type("call WorkshopTermsModal CloseMenu", "wait 1", "call OptionsMenuWorkshop AddClipPackSelected", "wait 1");
        Assert.Contains("AcceptTerms", Program.Screen());
        Type("call WorkshopTermsModal AcceptTerms", "wait 1", "call OptionsMenuAddNewClipPack OpenFileBrowser", $"pick {Pack("good")}");

        Assert.DoesNotContain("AcceptTerms", Program.Screen());
        // Once the terms are accepted, the file browser opens and the 5 clips are counted.
        Assert.Contains("OptionsMenuAddNewClipPack/infoText: 5 Clips encontrados", Program.Screen());
    }

    [Theory]
    [InlineData("novc", "Falta la carpeta de videoclips")]
    [InlineData("nosub", "Falta la carpeta de subtitulos")]
    [InlineData("few", "Incluye al menos 5 clips")]
    [InlineData("nosrt", "Falta el archivo srt del clip: Pack5-m-1.50-4.0.mp4")]
    [InlineData("nodub", "Al archivo de subtitulos le falta la seccion [male_dub] o [female_dub] para el clip: Pack")]
    [InlineData("big", "La imagen de previsualizacion debe ser inferior a 1 MB")]
    public void BadFolderGivesItsMessageAndCannotUpload(string name, string message)
    {
        // Each name builds the fault its message reports: no folders, no Subtitles folder, 3
        // clips, 5 clips with 4 subtitle files, no dub marker, or a large preview.
        string folder = name switch
        {
            "novc" => Directory.CreateDirectory(Path.Combine(_packs, name)).FullName,
            "nosub" => Pack(name, subtitles: false, srts: 0),
            "few" => Pack(name, 3, 3),
            "nosrt" => Pack(name, 5, 4),
            "nodub" => Pack(name, dub: false),
            _ => Pack(name, previewBytes: 1000000),
        };
        AddNew("call OptionsMenuAddNewClipPack OpenFileBrowser", $"pick {folder}");
        Assert.Contains("OptionsMenuAddNewClipPack/infoText: " + message, Program.Screen());

        // Even with a title set, Upload is refused because the folder check failed.
        Type("call titleInput SetInputText Pack", "call OptionsMenuAddNewClipPack Upload", "wait 1");
        Assert.Contains("infoText: Elige una carpeta de paquetes de clips valida", Program.Screen());
    }

    [Fact]
    public void NewPackUploadsOpensItsPageAndCanBeUpdated()
    {
        AddNew("call OptionsMenuAddNewClipPack OpenFileBrowser", $"pick {Pack("good")}", "call OptionsMenuAddNewClipPack Upload");
        // Upload without a title is refused with its own message.
        Assert.Contains("infoText: Please enter a title for the clip pack", Program.Screen());

        Type("call titleInput SetInputText MyPack", "call OptionsMenuAddNewClipPack Upload", "wait 0.05");
        // Progress shows 0.05 s in, and 1 s later the upload has finished and the pack page is
        // opened.
        Assert.Contains("% completo", Program.Screen());
        Type("wait 1");
        Assert.Contains("infoText: Your clip pack was uploaded successfully.", Program.Screen());
        Assert.True(Logged("OpenURL https://steamcommunity.com/sharedfiles/filedetails/?id=3000000001"));

        Type("press 0", "wait 1", "call OptionsMenuWorkshop UpdateClipPackSelected", "wait 1");
        Assert.Contains("OptionsMenuUpdateClipPackList/myPack1/label: MyPack", Program.Screen());
        Type("call myPack1 Confirm", "wait 1", "call OptionsMenuUpdateClipPack OpenFileBrowser", $"pick {Pack("v2", 6, 6)}",
            "call OptionsMenuUpdateClipPack Upload", "wait 1");
        Assert.Contains("OptionsMenuUpdateClipPack/infoText: Your clip pack was updated successfully.", Program.Screen());
        // The 6-clip folder replaced the 5 clips in the installed item.
        Assert.Equal(6, Directory.GetFiles(Path.Combine(Steamworks.SteamStandIn.InstallFolder(3000000001), "VideoClips")).Length);
    }

    [Fact]
    public void SubscribedPackSuppliesTheGameClipsWithSubtitlesAndThumbnails()
    {
        // Subscribes to a pack folder under the title "Their Pack", listed as pack2 next to pack1.
        Type($"subscribe {Pack("theirs")} Their Pack");
        OpenOptions("call OptionsMenu ShowClipPackMenu", "wait 1");
        Assert.Contains("OptionsMenuSelectClipPacks/pack2/label: Their Pack", Program.Screen());

        // pack1 is turned off so the subscribed pack supplies the clips, and Twitch clip picks put
        // thumbnails on the cards.
        Type("call pack1 Confirm", "press 0", "wait 2", "call OptionsMenu ShowStreamingMenu", "wait 2", "call twitchAudienceIntegration Confirm", "wait 1",
            "call accessCodeInput set_text streamer-token", "call TwitchIntegrationModal Authorize", "wait 1", "call TwitchIntegrationModal CloseMenu",
            "wait 1", "call twitchPicksNextClip Confirm", "press 0", "wait 2", "press 0", "wait 2", "call LocalPlayWebMenu OpenLoadout", "wait 2",
            "call OptionsMenuLoadout StartGame", "wait 3", "join ana", "join ben", "join cy", "wait 1", "press 1", "wait 8", "skip ana", "wait 12");

        // A pack clip plays with its subtitle line, and a card shows its thumbnail.
        Assert.Matches(@"Video play Pack\d-m-1.50-4.0.mp4", string.Join("\n", Log));
        Assert.True(Logged("Pack line"));
        Assert.Matches(@"cards0/image: \[image Pack\d-m-1.50-4.0\]", Program.Screen());
    }

    [Fact]
    public void TurningEveryPackOffKeepsTheGameClips()
    {
        Type($"subscribe {Pack("theirs")} Their Pack");
        Title();
        // Steam downloads the installed pack again, as after its author updates it.
        Steamworks.SteamUGC.DownloadItem(new Steamworks.PublishedFileId_t(3000000001), true);
        // Both packs are switched off.
        Type("wait 1", "call LocalPlayWebMenu OpenOptionsPanel", "wait 2", "call OptionsMenu ShowClipPackMenu", "wait 1", "call pack1 Confirm", "call pack2 Confirm");

        Assert.False(Logged("Exception"));
        // The re-download adds no third row, and pack1 comes back on so the game still has clips.
        Assert.DoesNotContain("pack3/", Program.Screen());
        Assert.Contains("pack1/valueText: ON", Program.Screen());
        Assert.Contains("pack2/valueText: OFF", Program.Screen());
    }
}
