/*
 * Tests audio, themes, popups, screens, capture and the scroll view in a started World. Audio
 * checks read the AudioManager's one-shot channels 3 and 4 and its mixer snapshot name, including
 * after a restart. Themes come from MakeTheme, acting on a single Material, and run as
 * ThemeManager coroutines stepped by world.RunFrames. Private fields are read and written by name
 * through Host.Scene.Get and Set. Popups are counted with PopupBase.NumPopupsActive and screens
 * with Engine.FindAll.
 */
using Core.Audio;
using Core.Events;
using Core.Utils;
using UI;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PresentationTests
    {
        [Fact]
        public void ButtonsPlayOnOneShotChannelsAndAudioChoicesSurviveARestart()
        {
            using (World world = new World())
            {
                world.Start();
                World.Find<NoAdsButton>().OnNoAdsPressed();
                // The No Ads button plays BUTTON_POSITIVE on one-shot channel 3.
                Assert.Equal(AudioClips.BUTTON_POSITIVE, OneShotSource(3).clip.name);

                AudioManager audio = World.Find<AudioManager>();
                // The snapshot follows the switches: SFX off gives "Music", music off with SFX on
                // gives "SFX", and all audio off gives "None".
                audio.SetSFXEnable(false, true);
                Assert.Equal("Music", Snapshot());
                audio.SetSFXEnable(true, true);
                audio.SetMusicEnable(false, true);
                Assert.Equal("SFX", Snapshot());
                audio.SetAudioEnable(false, true);
                Assert.Equal("None", Snapshot());
                world.Restart();
                Assert.Equal("None", Snapshot());
                // "None" survives the restart. Turning audio back on gives "SFX" because music is
                // still off.
                World.Find<AudioManager>().SetAudioEnable(true);
                Assert.Equal("SFX", Snapshot());

                // The 40 frames are run first so that earlier one-shots have ended. Neither
                // channel playing then shows that the unknown name started nothing.
                world.RunFrames(40);
                audio.PlayOneShot("NO_SUCH_CLIP");
                Assert.False(OneShotSource(3).isPlaying || OneShotSource(4).isPlaying);
            }
        }

        [Fact]
        public void ThemesLerpTheirMaterialsAndANewerThemeStopsAnOlderOne()
        {
            using (World world = new World())
            {
                world.Start();
                Material material = new Material();
                Texture texture = new Texture2D(1, 1);
                // Red 1 makes the day theme end at glow 1 and offset x 2.
                Theme day = MakeTheme(material, new Color(1f, 0f, 0f), texture);
                Color heard = new Color();
                ThemeListener listener = new GameObject().AddComponent<ThemeListener>();
                ThemeListener.ThemeColorChangeEvent changed = new ThemeListener.ThemeColorChangeEvent();
                changed.AddListener(delegate(Color value) { heard = value; });
                // The listener watches the day theme's _Color property, and the changed event
                // stores each colour it reports in heard.
                Host.Scene.Set(listener, "m_property", day.instructions[0].targets[0]);
                Host.Scene.Set(listener, "m_onPropertyColorChange", changed);

                ThemeManager themes = MonoSingleton<ThemeManager>.Instance;
                themes.StartCoroutine(themes.GoToTheme(day, 1f));
                // After 14 frames of a 1-second move, the values are about halfway: red 0.5, glow
                // 0.5 and offset x 1, which is half of 2. The texture is already swapped by then.
                world.RunFrames(14);
                Assert.Equal(0.5f, material.GetColor("_Color").r, 2);
                Assert.Equal(0.5f, material.GetFloat("_Glow"), 2);
                Assert.Equal(1f, material.GetVector("_Offset").x, 2);
                Assert.Same(texture, material.GetTexture("_MainTex"));

                // the day theme would end on red
                themes.StartCoroutine(themes.GoToTheme(MakeTheme(material, Color.black, null), 0f));
                world.RunFrames(30);
                // Black, not red, after 30 frames shows that the older day coroutine stopped. The
                // listener also reports black.
                Assert.Equal(Color.black, material.GetColor("_Color"));
                Assert.Equal(Color.black, heard);
                Theme white = MakeTheme(material, new Color(1f, 1f, 1f), null);
                // ApplyInstant sets the values without running any frames.
                white.ApplyInstant();
                Assert.Equal(new Color(1f, 1f, 1f), material.GetColor("_Color"));
            }
        }

        [Fact]
        public void PopupsOpenCountAndCloseAndScreensGoBack()
        {
            using (World world = new World())
            {
                // no special offer popup
                world.Server.Catalogue.specialOffers.Clear();
                world.Start();
                Application.internetReachability = NetworkReachability.NotReachable;
                World.Find<NoAdsButton>().OnNoAdsPressed();
                // While offline, the No Ads button opens the no-connection popup.
                Assert.NotNull(World.Find<PopupNoConnection>());
                Assert.Equal(1, PopupBase.NumPopupsActive());
                GeneralEvents.SendSystemBackPressedEvent();
                // Back closes the popup: the count drops at once, and the object is gone after 20
                // frames.
                Assert.Equal(0, PopupBase.NumPopupsActive());
                world.RunFrames(20);
                Assert.Null(World.Find<PopupNoConnection>());

                int result = -1;
                PopupBase.ShowPopup<PopupNoConnection>(PopupNoConnection.PREFAB_NAME, delegate(int r) { result = r; }).OnClosePressed();
                // The close button reports 0 to the callback and leaves no popup active.
                Assert.Equal(0, result);
                Assert.Equal(0, PopupBase.NumPopupsActive());

                int screens = Screens();
                string current = world.LoggedScreen();
                World.Find<CustomiseButton>().OnCustomisePressed();
                // Customise pushes one screen. Back pops it and restores the logged screen name.
                Assert.Equal(screens + 1, Screens());
                GeneralEvents.SendSystemBackPressedEvent();
                world.RunFrames(20);
                Assert.Equal(screens, Screens());
                Assert.Equal(current, world.LoggedScreen());

                GodMessagePopup message = PopupBase.ShowPopup<GodMessagePopup>(GodMessagePopup.PREFAB_NAME);
                message.Init("Maintenance", "Back soon");
                // Init writes the title and body into the popup's private Text fields.
                Assert.Equal("Maintenance", ((Text)Host.Scene.Get(message, "m_title")).text);
                Assert.Equal("Back soon", ((Text)Host.Scene.Get(message, "m_body")).text);
            }
        }

        [Fact]
        public void CaptureGivesATextureOfTheSizeAndScrollViewReportsDragEnd()
        {
            using (World world = new World())
            {
                world.Start();
                Utils.RenderCameraWorld capture = World.Find<Utils.RenderCameraWorld>();
                capture.StartCoroutine(capture.SetupCapture(256, 128));
                // The capture coroutine needs one frame before RetrieveTexture returns a texture
                // of the requested size.
                world.RunFrames(1);
                Texture2D texture = capture.RetrieveTexture();
                Assert.Equal(256, texture.width);
                Assert.Equal(128, texture.height);

                bool ended = false;
                ShareMomentScrollView view = new GameObject().AddComponent<ShareMomentScrollView>();
                view.Init(delegate { ended = true; });
                // Ending a drag calls the callback given to Init.
                view.OnEndDrag(new PointerEventData());
                Assert.True(ended);
            }
        }

        [Fact]
        public void ClipLookupsOneShotRotationAndConditionalThemes()
        {
            using (World world = new World())
            {
                world.Start();
                AudioClipGroup clips = World.Find<AudioManager>().GetAudioClips();
                Assert.Equal("MENU_SELECT", clips.GetClipFromName("MENU_SELECT").name);
                // An unknown name gives back a clip whose audioClip is null, not a null clip.
                Assert.Null(clips.GetClipFromName("NO_SUCH_CLIP").audioClip);
                Assert.Same(clips.audioClips[2], clips.GetClipAtIndex(2));
                // An index equal to Count wraps to the first clip. For example, with 5 clips,
                // index 5 gives clip 0.
                Assert.Same(clips.audioClips[0], clips.GetClipAtIndex(clips.audioClips.Count));

                string[] names = { "MENU_SELECT", "BUTTON_BACK", "GIFT_BOX_OPEN" };
                // One-shots take turns: channel 3, then 4, then 3 again.
                int[] channels = { 3, 4, 3 };
                for (int i = 0; i < names.Length; i++)
                {
                    World.Find<AudioManager>().PlayOneShot(names[i]);
                    Assert.Equal(names[i], OneShotSource(channels[i]).clip.name);
                }

                Material material = new Material();
                float value = 0.5f;
                Theme theme = MakeTheme(material, new Color(1f, 1f, 1f), null);
                // The glow follows the delegate. It takes the first value, 0.5, at once, then
                // rises to 1 on the next frame.
                MonoSingleton<ThemeManager>.Instance.StartCoroutine(theme.ApplyConditional(delegate { return value; }));
                Assert.Equal(0.5f, material.GetFloat("_Glow"));
                value = 1f;
                world.RunFrames(1);
                Assert.Equal(1f, material.GetFloat("_Glow"));
                // stopped at 1
                value = 0.25f;
                world.RunFrames(3);
                Assert.Equal(1f, material.GetFloat("_Glow"));
            }
        }

        private static string Snapshot()
        {
            return World.Find<AudioManager>().GetAudioMixer().CurrentSnapshot.name;
        }

        private static AudioSource OneShotSource(int channel)
        {
            return World.Find<AudioManager>().GetAudioSourceForChannel(channel);
        }

        private static int Screens()
        {
            // Counts every UI.Screen in the scene.
            return System.Linq.Enumerable.Count(Engine.FindAll<UI.Screen>());
        }

        // Sets the colour, glow (its red), texture and offset (twice its red).
        private static Theme MakeTheme(Material material, Color color, Texture texture)
        {
            Theme theme = ScriptableObject.CreateInstance<Theme>();
            string[] names = { "_Color", "_Glow", "_MainTex", "_Offset" };
            for (int i = 0; i < names.Length; i++)
            {
                ThemeInstruction instruction = new ThemeInstruction();
                // Casting the loop index relies on the first four ThemeProperty.Type values lining
                // up with names, so the type at index i goes with names[i].
                instruction.type = (ThemeProperty.Type)i;
                instruction.color = color;
                instruction.floatValue = color.r;
                instruction.texture = texture;
                instruction.vector = new Vector4(2f * color.r, 0f, 0f, 0f);
                ThemeProperty property = new ThemeProperty();
                property.name = names[i];
                property.material = material;
                instruction.targets.Add(property);
                theme.instructions.Add(instruction);
            }
            return theme;
        }
    }
}
