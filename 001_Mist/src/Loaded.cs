using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace Mist
{
    [Dependency(typeof(Assets))]
    public partial class Loaded : EngineComponent
    {
#region Shortcuts

        /// <summary>
        /// Every handle in this region is a public static field that is not readonly, so any code
        /// can reassign it. As a reference-type static, each one reads as null until it is
        /// assigned. Names follow Source_Category_Asset, where the first part is Content, Core or
        /// Game.
        /// </summary>
        public static IHandle<FontResource> Content_Fonts_Button;
        public static IHandle<FontResource> Content_Fonts_DebugDraw;
        public static IHandle<FontResource> Content_Fonts_Default;
        /// <summary>
        /// Fonts, like most categories here, carry a None entry alongside the named ones. It is a
        /// separate handle, not an absent value, so null and None are two distinct states for
        /// callers to check.
        /// </summary>
        public static IHandle<FontResource> Content_Fonts_None;
        public static IHandle<FontResource> Content_Fonts_Small;
        public static IHandle<FontResource> Content_Fonts_Title;
        /// <summary>
        /// Core_Textures_Black comes before the Core archetypes because sorting is by asset name,
        /// and "Black" precedes "CameraOrthographic". Category order is only the tiebreak.
        /// </summary>
        public static IHandle<PngTexture2DResource> Core_Textures_Black;
        /// <summary>
        /// Archetypes are held as CloneableResource of Mist.Doodad, not as Doodad directly. The
        /// handle gives access to the resource wrapper, and each caller reaches the Doodad through
        /// it.
        /// </summary>
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_CameraOrthographic;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_CameraPerspective;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_Cursor;
        public static IHandle<PngTexture2DResource> Core_Textures_DebugCircle16;
        public static IHandle<PngTexture2DResource> Core_Textures_DebugCircle32;
        /// <summary>
        /// The Core source has a Default and a None handle for each of its categories: Activities,
        /// Animations, BorderedSprites, Archetypes, Gradients, Sounds, Textures, SoundCues,
        /// LevelsSpaces and SpriteSheets. They share an asset name, so they appear as two runs, one
        /// for Default and one for None.
        /// </summary>
        public static IHandle<CloneableResource<Mist.Activity>> Core_Activities_Default;
        public static IHandle<AnimationResource> Core_Animations_Default;
        public static IHandle<BorderedSpriteResource> Core_BorderedSprites_Default;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_Default;
        public static IHandle<GradientResource> Core_Gradients_Default;
        public static IHandle<OggSoundEffectResource> Core_Sounds_Default;
        public static IHandle<PngTexture2DResource> Core_Textures_Default;
        public static IHandle<SoundCueResource> Core_SoundCues_Default;
        /// <summary>
        /// Levels are typed CloneableResource of Mist.Space, and the category is spelled
        /// LevelsSpaces in every level handle. Keep that spelling when adding levels so they sort
        /// and group with the rest.
        /// </summary>
        public static IHandle<CloneableResource<Mist.Space>> Core_LevelsSpaces_Default;
        public static IHandle<SpriteSheetResource> Core_SpriteSheets_Default;
        public static IHandle<PngTexture2DResource> Core_Textures_DefaultBorderedSprite;
        public static IHandle<PngTexture2DResource> Core_Textures_DefaultSpriteSheet;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_EditorCamera;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_MotionBlurFader;
        /// <summary>
        /// This None run mirrors the Default run above it, one handle per Core category, in the
        /// same category order.
        /// </summary>
        public static IHandle<CloneableResource<Mist.Activity>> Core_Activities_None;
        public static IHandle<AnimationResource> Core_Animations_None;
        public static IHandle<BorderedSpriteResource> Core_BorderedSprites_None;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_None;
        public static IHandle<GradientResource> Core_Gradients_None;
        public static IHandle<OggSoundEffectResource> Core_Sounds_None;
        public static IHandle<PngTexture2DResource> Core_Textures_None;
        public static IHandle<SoundCueResource> Core_SoundCues_None;
        public static IHandle<CloneableResource<Mist.Space>> Core_LevelsSpaces_None;
        public static IHandle<SpriteSheetResource> Core_SpriteSheets_None;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_RepeatingSprite;
        public static IHandle<CloneableResource<Mist.Doodad>> Core_Archetypes_Sprite;
        /// <summary>
        /// Core_Textures_White and Game_Textures_White are two distinct fields. The source prefix
        /// is part of the name, so the same asset name may exist once per source.
        /// </summary>
        public static IHandle<PngTexture2DResource> Core_Textures_White;
        public static IHandle<GradientResource> Game_Gradients_Acid;
        /// <summary>
        /// Pixel types are CloneableResource of Mist.Pixel. Most have a same-named texture, and
        /// many have a same-named gradient, all sorted together under one asset name.
        /// </summary>
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Acid;
        public static IHandle<PngTexture2DResource> Game_Textures_Acid;
        public static IHandle<GradientResource> Game_Gradients_AcidAsh;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_AcidAsh;
        public static IHandle<PngTexture2DResource> Game_Textures_AcidAsh;
        /// <summary>
        /// Looping sounds carry a Loop suffix on the asset name. That suffix places them after the
        /// plain asset entries, for example AcidAshLoop after AcidAsh.
        /// </summary>
        public static IHandle<OggSoundEffectResource> Game_Sounds_AcidAshLoop;
        public static IHandle<OggSoundEffectResource> Game_Sounds_AcidLoop;
        public static IHandle<GradientResource> Game_Gradients_Agent1;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Agent1;
        public static IHandle<PngTexture2DResource> Game_Textures_Agent1;
        public static IHandle<GradientResource> Game_Gradients_Agent2;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Agent2;
        public static IHandle<PngTexture2DResource> Game_Textures_Agent2;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Amethyst;
        public static IHandle<PngTexture2DResource> Game_Textures_Amethyst;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Antibody;
        public static IHandle<PngTexture2DResource> Game_Textures_Antibody;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_AntiGravity;
        public static IHandle<PngTexture2DResource> Game_Textures_AntiGravity;
        public static IHandle<GradientResource> Game_Gradients_AntiGravityAsh;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_AntiGravityAsh;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Apple;
        public static IHandle<PngTexture2DResource> Game_Textures_Apple;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_AppleLeaf;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_AppleSeed;
        public static IHandle<PngTexture2DResource> Game_Textures_AppleSeed;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_AppleTree;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Bacteria;
        public static IHandle<PngTexture2DResource> Game_Textures_Bacteria;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BaDam;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Battery;
        public static IHandle<PngTexture2DResource> Game_Textures_Battery;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Beanstalk;
        /// <summary>
        /// A PixelSoundEventResource handle often sits beside numbered OggSoundEffect handles of
        /// the same stem, such as Beanstalk01 and Beanstalk02. The event and the raw sounds stay
        /// separate fields.
        /// </summary>
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_Beanstalk;
        public static IHandle<PngTexture2DResource> Game_Textures_Beanstalk;
        /// <summary>
        /// Numbered sound variants use two-digit suffixes starting at 01, so that text order
        /// matches numeric order up to 99.
        /// </summary>
        public static IHandle<OggSoundEffectResource> Game_Sounds_Beanstalk01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Beanstalk02;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BeanstalkExterior;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BeanstalkLeaf;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BeanstalkSeed;
        public static IHandle<PngTexture2DResource> Game_Textures_BeanstalkSeed;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Bee;
        public static IHandle<PngTexture2DResource> Game_Textures_Bee;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Beehive;
        public static IHandle<PngTexture2DResource> Game_Textures_Beehive;
        /// <summary>
        /// Tile textures use a Tile suffix and sort right after their base asset. Not every tile
        /// has a pixel type of the same name, as BeehiveTile shows.
        /// </summary>
        public static IHandle<PngTexture2DResource> Game_Textures_BeehiveTile;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BeeLargeLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BeeWithNectar;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Belong;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BelongChilled;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BlackHole;
        public static IHandle<PngTexture2DResource> Game_Textures_BlackHole;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BlackHoleLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BlastingCap;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_BlastingCap;
        public static IHandle<PngTexture2DResource> Game_Textures_BlastingCap;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BlastingCap01;
        public static IHandle<PngTexture2DResource> Game_Textures_BlastingCapTile;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Blizzard;
        public static IHandle<PngTexture2DResource> Game_Textures_Blizzard;
        public static IHandle<GradientResource> Game_Gradients_BlizzardDebris;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BlizzardDebris;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BlizzardLoop;
        public static IHandle<PngTexture2DResource> Game_Textures_BlizzardTile;
        public static IHandle<GradientResource> Game_Gradients_Block;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Block;
        public static IHandle<PngTexture2DResource> Game_Textures_Block;
        public static IHandle<GradientResource> Game_Gradients_BlockBlack;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BlockBlack;
        public static IHandle<PngTexture2DResource> Game_Textures_BlockBlack;
        public static IHandle<GradientResource> Game_Gradients_BlockBrown;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BlockBrown;
        public static IHandle<PngTexture2DResource> Game_Textures_BlockBrown;
        public static IHandle<GradientResource> Game_Gradients_BlockDarkBrown;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BlockDarkBrown;
        public static IHandle<PngTexture2DResource> Game_Textures_BlockDarkBrown;
        public static IHandle<GradientResource> Game_Gradients_BlockWhite;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_BlockWhite;
        public static IHandle<PngTexture2DResource> Game_Textures_BlockWhite;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Blood;
        public static IHandle<PngTexture2DResource> Game_Textures_Blood;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Bone;
        public static IHandle<PngTexture2DResource> Game_Textures_Bone;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Boss;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BossClubmix;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BossOriginal;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Bramble;
        public static IHandle<PngTexture2DResource> Game_Textures_Bramble;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Brick;
        public static IHandle<PngTexture2DResource> Game_Textures_Brick;
        public static IHandle<PngTexture2DResource> Game_Textures_BrickTile;
        public static IHandle<PngTexture2DResource> Game_Textures_BrowserLoading;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Bullet;
        public static IHandle<PngTexture2DResource> Game_Textures_Bullet;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_BulletHit;
        /// <summary>
        /// BulletHit has four numbered sounds, 01 through 04, and one PixelSoundEvents handle with
        /// the unnumbered stem.
        /// </summary>
        public static IHandle<OggSoundEffectResource> Game_Sounds_BulletHit01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BulletHit02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BulletHit03;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BulletHit04;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_BulletShot;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BulletShot01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BulletShot02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_BulletShot03;
        /// <summary>
        /// A sprite-based character usually has an AnimationResource, a PngTexture2DResource and a
        /// SpriteSheetResource under the same asset name, listed in that order because categories
        /// sort alphabetically.
        /// </summary>
        public static IHandle<AnimationResource> Game_Animations_Bumbee;
        public static IHandle<PngTexture2DResource> Game_Textures_Bumbee;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Bumbee;
        public static IHandle<StatusEffectResource> Game_StatusEffects_Burn;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_BurnEffect;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Button;
        public static IHandle<OggSoundEffectResource> Game_Sounds_ButtonClick;
        /// <summary>
        /// SoundCueResource handles are distinct from OggSoundEffectResource handles of the same
        /// name. ButtonClick has both, while ButtonClickDisabled has only a cue.
        /// </summary>
        public static IHandle<SoundCueResource> Game_SoundCues_ButtonClick;
        public static IHandle<SoundCueResource> Game_SoundCues_ButtonClickDisabled;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Cactus;
        public static IHandle<PngTexture2DResource> Game_Textures_Cactus;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Cake;
        public static IHandle<PngTexture2DResource> Game_Textures_Cake;
        public static IHandle<PngTexture2DResource> Game_Textures_CakeTile;
        public static IHandle<PngTexture2DResource> Game_Textures_CaveBackgroundStalactites;
        public static IHandle<PngTexture2DResource> Game_Textures_CaveBackgroundStalagmites;
        public static IHandle<PngTexture2DResource> Game_Textures_CaveInsideWall;
        public static IHandle<PngTexture2DResource> Game_Textures_CaveStalactites;
        public static IHandle<PngTexture2DResource> Game_Textures_CaveStalagmites;
        public static IHandle<PngTexture2DResource> Game_Textures_CaveWall;
        /// <summary>
        /// Chapter levels are named ChapterNSectionM with single digits. Plain text sorting keeps
        /// them in numeric order only while both numbers stay below 10.
        /// </summary>
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter1Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter2Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter2Section2;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter2Section3;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter3Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter3Section2;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter4Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter5Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter6Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter7Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter7Section2;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter8Section1;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter8Section2;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter8Section3;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter8Section4;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Chapter8Section5;
        /// <summary>
        /// CharacterAnimationsResource is its own category, separate from the individual
        /// AnimationResource handles such as CharacterIdle and CharacterWalk below.
        /// </summary>
        public static IHandle<CharacterAnimationsResource> Game_CharacterAnimations_Character;
        public static IHandle<PngTexture2DResource> Game_Textures_Character;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Character;
        public static IHandle<AnimationResource> Game_Animations_CharacterClimb;
        public static IHandle<AnimationResource> Game_Animations_CharacterCrouch;
        public static IHandle<OggSoundEffectResource> Game_Sounds_CharacterDialog01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_CharacterDialog02;
        public static IHandle<PngTexture2DResource> Game_Textures_CharacterEyes;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_CharacterEyes;
        public static IHandle<AnimationResource> Game_Animations_CharacterIdle;
        public static IHandle<AnimationResource> Game_Animations_CharacterJump;
        public static IHandle<AnimationResource> Game_Animations_CharacterSwim;
        public static IHandle<AnimationResource> Game_Animations_CharacterUserIdle;
        public static IHandle<AnimationResource> Game_Animations_CharacterWalk;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Checkpoint;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Checkpoint;
        public static IHandle<SoundCueResource> Game_SoundCues_Checkpoint;
        public static IHandle<PngTexture2DResource> Game_Textures_CheckpointCrystalFinish;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_CheckpointCrystalFinish;
        public static IHandle<PngTexture2DResource> Game_Textures_CheckpointCrystalStart;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_CheckpointCrystalStart;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_ClimbableStone;
        public static IHandle<PngTexture2DResource> Game_Textures_ClimbableStone;
        public static IHandle<PngTexture2DResource> Game_Textures_ClimbableStoneTile;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Clone;
        public static IHandle<PngTexture2DResource> Game_Textures_Clone;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Cloud;
        public static IHandle<PngTexture2DResource> Game_Textures_Cloud;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Coin;
        public static IHandle<PngTexture2DResource> Game_Textures_Coin;
        public static IHandle<SoundCueResource> Game_SoundCues_Coin;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Coin;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Coin01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Coin02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Coin03;
        public static IHandle<GradientResource> Game_Gradients_Cold;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Combustion;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_Combustion;
        public static IHandle<PngTexture2DResource> Game_Textures_Combustion;
        public static IHandle<PngTexture2DResource> Game_Textures_Connected;
        public static IHandle<PngTexture2DResource> Game_Textures_Connecting;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Connecting;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Connection;
        public static IHandle<StatusEffectResource> Game_StatusEffects_Cool;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Crab;
        public static IHandle<PngTexture2DResource> Game_Textures_Crab;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Crab;
        public static IHandle<PngTexture2DResource> Game_Textures_CrabCollision;
        public static IHandle<SoundCueResource> Game_SoundCues_CrabSnap;
        public static IHandle<OggSoundEffectResource> Game_Sounds_CrabSnap01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_CrabSnap02;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Credits;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Crystal;
        public static IHandle<PngTexture2DResource> Game_Textures_Crystal;
        public static IHandle<GradientResource> Game_Gradients_CyanideGas;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_CyanideGas;
        public static IHandle<PngTexture2DResource> Game_Textures_CyanideGas;
        public static IHandle<OggSoundEffectResource> Game_Sounds_CyanideGasLoop;
        public static IHandle<GradientResource> Game_Gradients_DayNightAmbientLight;
        public static IHandle<GradientResource> Game_Gradients_DayNightGodRayLight;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_DecorativeLava;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_DecorativeSand;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_DecorativeWater;
        /// <summary>
        /// The Game source also has Default entries, for CharacterAnimations, PixelTypes,
        /// PixelSoundEvents and StatusEffects. They are separate from the Core Default set.
        /// </summary>
        public static IHandle<CharacterAnimationsResource> Game_CharacterAnimations_Default;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Default;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_Default;
        public static IHandle<StatusEffectResource> Game_StatusEffects_Default;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Demo;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Determined;
        public static IHandle<OggSoundEffectResource> Game_Sounds_DeterminedRelaxed;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Dialog;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_DialogCharacter;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_DialogInteractor;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_DialogInteractorSlow;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_DialogTrigger;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_DialogTriggerInvisible;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Diamond;
        public static IHandle<PngTexture2DResource> Game_Textures_Diamond;
        public static IHandle<GradientResource> Game_Gradients_Dirt;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Dirt;
        public static IHandle<PngTexture2DResource> Game_Textures_Dirt;
        public static IHandle<PngTexture2DResource> Game_Textures_DirtBottomRepeatPixelated;
        public static IHandle<PngTexture2DResource> Game_Textures_DirtPixelated;
        public static IHandle<PngTexture2DResource> Game_Textures_Disconnected;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Door;
        public static IHandle<PngTexture2DResource> Game_Textures_Door;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Dug;
        public static IHandle<PngTexture2DResource> Game_Textures_Dug;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Dug;
        public static IHandle<OggSoundEffectResource> Game_Sounds_DugDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_DugDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_DugHurt;
        public static IHandle<OggSoundEffectResource> Game_Sounds_DugHurt01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_DugHurt02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_DugHurt03;
        public static IHandle<AnimationResource> Game_Animations_DugIdle;
        /// <summary>
        /// Talk and Voice assets are split across categories: the animation is DugTalk and the cue
        /// is DugVoice, with no shared name to link them.
        /// </summary>
        public static IHandle<AnimationResource> Game_Animations_DugTalk;
        public static IHandle<SoundCueResource> Game_SoundCues_DugVoice;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_DugVulnerable;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Dust;
        public static IHandle<PngTexture2DResource> Game_Textures_Dust;
        public static IHandle<OggSoundEffectResource> Game_Sounds_DustLoop;
        public static IHandle<OggSoundEffectResource> Game_Sounds_ElectricityLoop;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Electrode;
        public static IHandle<PngTexture2DResource> Game_Textures_Electrode;
        public static IHandle<SoundCueResource> Game_SoundCues_Electrode;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Electrode;
        public static IHandle<GradientResource> Game_Gradients_EternalFlame;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_EternalFlame;
        public static IHandle<PngTexture2DResource> Game_Textures_EternalFlame;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Explosive;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_Explosive;
        public static IHandle<PngTexture2DResource> Game_Textures_Explosive;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Explosive01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Explosive02;
        public static IHandle<PngTexture2DResource> Game_Textures_ExplosiveTile;
        public static IHandle<PngTexture2DResource> Game_Textures_Facebook;
        public static IHandle<PngTexture2DResource> Game_Textures_FacebookHover;
        public static IHandle<OggSoundEffectResource> Game_Sounds_FacingFear;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Farewell;
        public static IHandle<OggSoundEffectResource> Game_Sounds_FarewellOriginal;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Fertilizer;
        public static IHandle<PngTexture2DResource> Game_Textures_Fertilizer;
        public static IHandle<GradientResource> Game_Gradients_Fire;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Fire;
        public static IHandle<PngTexture2DResource> Game_Textures_Fire;
        public static IHandle<OggSoundEffectResource> Game_Sounds_FireLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Fish;
        public static IHandle<PngTexture2DResource> Game_Textures_Fish;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_FixedCameraWithMouse;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_FixedCameraWithoutMouse;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_FloatingText;
        public static IHandle<PngTexture2DResource> Game_Textures_FloraLeader;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_FloraLeader;
        public static IHandle<AnimationResource> Game_Animations_FloraLeaderIdle;
        public static IHandle<AnimationResource> Game_Animations_FloraLeaderTalk;
        public static IHandle<AnimationResource> Game_Animations_FloraLeaderTurn;
        public static IHandle<SoundCueResource> Game_SoundCues_FloraLeaderVoice;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Flower;
        public static IHandle<PngTexture2DResource> Game_Textures_Flower;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_FlowerSeed;
        public static IHandle<PngTexture2DResource> Game_Textures_FlowerSeed;
        public static IHandle<PngTexture2DResource> Game_Textures_FlowerTile;
        public static IHandle<GradientResource> Game_Gradients_Fluorescent;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Fluorescent;
        public static IHandle<PngTexture2DResource> Game_Textures_Fluorescent;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Fly;
        public static IHandle<PngTexture2DResource> Game_Textures_Fly;
        public static IHandle<OggSoundEffectResource> Game_Sounds_FlyLoop;
        public static IHandle<PngTexture2DResource> Game_Textures_ForestBushesDarkPixelated;
        public static IHandle<PngTexture2DResource> Game_Textures_ForestBushesLightPixelated;
        public static IHandle<PngTexture2DResource> Game_Textures_ForestForegroundPixelated;
        public static IHandle<PngTexture2DResource> Game_Textures_ForestSkyPixelated;
        public static IHandle<PngTexture2DResource> Game_Textures_ForestTrees1Pixelated;
        public static IHandle<PngTexture2DResource> Game_Textures_ForestTrees2Pixelated;
        public static IHandle<StatusEffectResource> Game_StatusEffects_Frozen;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_FrozenEffect;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Fuse;
        public static IHandle<PngTexture2DResource> Game_Textures_Fuse;
        public static IHandle<PngTexture2DResource> Game_Textures_FuseTile;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericBeaker;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericBottle;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericBucket;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericPlastic;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericSand;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericSeed;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericSmoke;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericSolid;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericSpray;
        public static IHandle<PngTexture2DResource> Game_Textures_GenericTank;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Glass;
        public static IHandle<PngTexture2DResource> Game_Textures_Glass;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_GlassShatter;
        public static IHandle<OggSoundEffectResource> Game_Sounds_GlassShatter01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_GlassShatter02;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Gold;
        public static IHandle<PngTexture2DResource> Game_Textures_Gold;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Grass;
        public static IHandle<PngTexture2DResource> Game_Textures_Grass;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_GrassSeed;
        public static IHandle<PngTexture2DResource> Game_Textures_GrassSeed;
        public static IHandle<StatusEffectResource> Game_StatusEffects_Heal;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_HealingBalm;
        public static IHandle<PngTexture2DResource> Game_Textures_HealingBalm;
        public static IHandle<GradientResource> Game_Gradients_HealParticle;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_HealParticle;
        public static IHandle<PngTexture2DResource> Game_Textures_HealParticle;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Helicopter;
        public static IHandle<PngTexture2DResource> Game_Textures_Helicopter;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Helicopter;
        public static IHandle<PngTexture2DResource> Game_Textures_HelicopterCollision;
        public static IHandle<AnimationResource> Game_Animations_HelicopterFlying;
        public static IHandle<SoundCueResource> Game_SoundCues_HelicopterIdle;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HelicopterIdleLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_HighExplosive;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_HighExplosive;
        public static IHandle<PngTexture2DResource> Game_Textures_HighExplosive;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HighExplosive01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HighExplosive02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HighExplosive03;
        public static IHandle<PngTexture2DResource> Game_Textures_HighExplosiveTile;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Hole;
        public static IHandle<PngTexture2DResource> Game_Textures_Hole;
        public static IHandle<GradientResource> Game_Gradients_Honey;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Honey;
        public static IHandle<PngTexture2DResource> Game_Textures_Honey;
        public static IHandle<CharacterAnimationsResource> Game_CharacterAnimations_Horse;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Horse;
        public static IHandle<PngTexture2DResource> Game_Textures_Horse;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Horse;
        public static IHandle<PngTexture2DResource> Game_Textures_HorseCollision;
        public static IHandle<SoundCueResource> Game_SoundCues_HorseDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_HorseGallop;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HorseGallop01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HorseGallop02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HorseGallop03;
        public static IHandle<SoundCueResource> Game_SoundCues_HorseHurt;
        public static IHandle<AnimationResource> Game_Animations_HorseIdle;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HorseIdle;
        public static IHandle<SoundCueResource> Game_SoundCues_HorseIdle;
        public static IHandle<AnimationResource> Game_Animations_HorseJump;
        public static IHandle<SoundCueResource> Game_SoundCues_HorseJump;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HorseJump01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HorseJump02;
        public static IHandle<CharacterAnimationsResource> Game_CharacterAnimations_HorsePlayer;
        public static IHandle<AnimationResource> Game_Animations_HorsePlayerIdle;
        public static IHandle<AnimationResource> Game_Animations_HorsePlayerJump;
        public static IHandle<AnimationResource> Game_Animations_HorsePlayerRun;
        public static IHandle<AnimationResource> Game_Animations_HorsePlayerUserIdle;
        public static IHandle<AnimationResource> Game_Animations_HorseRun;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HorseWhinny;
        public static IHandle<GradientResource> Game_Gradients_Hot;
        public static IHandle<GradientResource> Game_Gradients_HotAir;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_HotAir;
        public static IHandle<PngTexture2DResource> Game_Textures_HotAir;
        public static IHandle<GradientResource> Game_Gradients_HotWater;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Hound;
        public static IHandle<SoundCueResource> Game_SoundCues_HoundDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_HoundHurt;
        public static IHandle<AnimationResource> Game_Animations_Hoverboard;
        public static IHandle<PngTexture2DResource> Game_Textures_Hoverboard;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Hoverboard;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HowFar;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HowFarAngelic;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HowFarChilled;
        public static IHandle<OggSoundEffectResource> Game_Sounds_HowFarForest;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Hud;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_HudCoin;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Ice;
        public static IHandle<PngTexture2DResource> Game_Textures_Ice;
        public static IHandle<GradientResource> Game_Gradients_IceBomb;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_IceBomb;
        public static IHandle<PngTexture2DResource> Game_Textures_IceBomb;
        public static IHandle<OggSoundEffectResource> Game_Sounds_IceBombExplosion;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_IceBombExplosion;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_IceLadder;
        public static IHandle<PngTexture2DResource> Game_Textures_IceLadder;
        public static IHandle<PngTexture2DResource> Game_Textures_IceLadderTile;
        public static IHandle<GradientResource> Game_Gradients_IceMagic;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_IceMagic;
        public static IHandle<PngTexture2DResource> Game_Textures_IceMagic;
        public static IHandle<GradientResource> Game_Gradients_IceMagicAsh;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_IceMagicAsh;
        public static IHandle<PngTexture2DResource> Game_Textures_IceMagicAsh;
        public static IHandle<OggSoundEffectResource> Game_Sounds_IceMagicAshLoop;
        public static IHandle<OggSoundEffectResource> Game_Sounds_IceMagicLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Icicle;
        public static IHandle<PngTexture2DResource> Game_Textures_Icicle;
        public static IHandle<GradientResource> Game_Gradients_Impact;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Impact;
        public static IHandle<PngTexture2DResource> Game_Textures_Impact;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Infinite;
        public static IHandle<GradientResource> Game_Gradients_Insecticide;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Insecticide;
        public static IHandle<PngTexture2DResource> Game_Textures_Insecticide;
        public static IHandle<OggSoundEffectResource> Game_Sounds_InsecticideLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_InstaBomb;
        public static IHandle<PngTexture2DResource> Game_Textures_InstaBomb;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_InstaNuke;
        public static IHandle<PngTexture2DResource> Game_Textures_InstaNuke;
        public static IHandle<OggSoundEffectResource> Game_Sounds_InvincibleOriginal;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_InvisiBlock;
        public static IHandle<PngTexture2DResource> Game_Textures_InvisiBlock;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_InvisiBurn;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_ItemElement;
        public static IHandle<SoundCueResource> Game_SoundCues_ItemPickup;
        public static IHandle<OggSoundEffectResource> Game_Sounds_ItemPickup01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_ItemPickup02;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_ItemProxy;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_ItemSlot;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_ItemText;
        public static IHandle<GradientResource> Game_Gradients_Key;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Key;
        public static IHandle<PngTexture2DResource> Game_Textures_Key;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KeyLoop;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_KidsMode;
        /// <summary>
        /// KidsMode sounds run from 000 to 070, which is 71 handles. The three-digit padding keeps
        /// text order equal to numeric order up to 999.
        /// </summary>
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode000;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode001;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode002;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode003;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode004;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode005;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode006;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode007;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode008;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode009;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode010;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode011;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode012;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode013;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode014;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode015;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode016;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode017;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode018;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode019;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode020;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode021;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode022;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode023;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode024;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode025;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode026;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode027;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode028;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode029;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode030;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode031;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode032;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode033;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode034;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode035;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode036;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode037;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode038;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode039;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode040;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode041;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode042;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode043;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode044;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode045;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode046;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode047;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode048;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode049;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode050;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode051;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode052;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode053;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode054;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode055;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode056;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode057;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode058;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode059;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode060;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode061;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode062;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode063;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode064;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode065;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode066;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode067;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode068;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode069;
        public static IHandle<OggSoundEffectResource> Game_Sounds_KidsMode070;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Kongroth;
        public static IHandle<PngTexture2DResource> Game_Textures_Kongroth;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_LadyFlora;
        public static IHandle<PngTexture2DResource> Game_Textures_LadyFloraCollision;
        public static IHandle<OggSoundEffectResource> Game_Sounds_LadyFloraDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_LadyFloraDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_LadyFloraHurt;
        public static IHandle<OggSoundEffectResource> Game_Sounds_LadyFloraHurt01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_LadyFloraHurt02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_LadyFloraHurt03;
        public static IHandle<OggSoundEffectResource> Game_Sounds_LadyFloraHurt04;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Laser;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_Laser;
        public static IHandle<PngTexture2DResource> Game_Textures_Laser;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Laser01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Laser02;
        public static IHandle<GradientResource> Game_Gradients_Lava;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Lava;
        public static IHandle<PngTexture2DResource> Game_Textures_Lava;
        public static IHandle<OggSoundEffectResource> Game_Sounds_LavaLoop;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_LevelGateway;
        public static IHandle<PngTexture2DResource> Game_Textures_LevelGateway;
        public static IHandle<PngTexture2DResource> Game_Textures_LevelGatewayShadow;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_LevelTransition;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Lightning;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_Lightning;
        public static IHandle<PngTexture2DResource> Game_Textures_Lightning;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Lightning01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Lightning02;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_LightningCloud;
        public static IHandle<PngTexture2DResource> Game_Textures_LightningCloud;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Limestone;
        public static IHandle<PngTexture2DResource> Game_Textures_Limestone;
        public static IHandle<PngTexture2DResource> Game_Textures_LimestoneTile;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_LiquidNitrogen;
        public static IHandle<PngTexture2DResource> Game_Textures_LiquidNitrogen;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Loading;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Lost;
        public static IHandle<GradientResource> Game_Gradients_Magic;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Magic;
        public static IHandle<PngTexture2DResource> Game_Textures_Magic;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_MagicDust;
        public static IHandle<CloneableResource<Mist.Activity>> Game_Activities_Main;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Menu;
        public static IHandle<OggSoundEffectResource> Game_Sounds_MenuCameraMove;
        public static IHandle<SoundCueResource> Game_SoundCues_MenuCameraMove;
        public static IHandle<PngTexture2DResource> Game_Textures_MenuMiddle;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_MessageBox;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Metal;
        public static IHandle<PngTexture2DResource> Game_Textures_Metal;
        public static IHandle<PngTexture2DResource> Game_Textures_MetalTile;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Methane;
        public static IHandle<PngTexture2DResource> Game_Textures_Methane;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Mods;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Moss;
        public static IHandle<PngTexture2DResource> Game_Textures_Moss;
        public static IHandle<PngTexture2DResource> Game_Textures_MountainBackground;
        public static IHandle<PngTexture2DResource> Game_Textures_MountainBlue;
        public static IHandle<PngTexture2DResource> Game_Textures_MountainClouds;
        public static IHandle<PngTexture2DResource> Game_Textures_MountainFade;
        public static IHandle<PngTexture2DResource> Game_Textures_MountainPurple;
        public static IHandle<PngTexture2DResource> Game_Textures_MountainPurpleTrees;
        public static IHandle<PngTexture2DResource> Game_Textures_MountainYellow;
        public static IHandle<GradientResource> Game_Gradients_Mud;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Mud;
        public static IHandle<PngTexture2DResource> Game_Textures_Mud;
        public static IHandle<GradientResource> Game_Gradients_Neon;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Neon;
        public static IHandle<PngTexture2DResource> Game_Textures_Neon;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_NetworkSpriteProxy;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_NetworkSpriteProxyForcedGhost;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_NetworkTransformProxy;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Nitro;
        public static IHandle<PngTexture2DResource> Game_Textures_Nitro;
        /// <summary>
        /// The Game None entries cover CharacterAnimations, PixelTypes, PixelSoundEvents and
        /// StatusEffects, matching the Game Default set.
        /// </summary>
        public static IHandle<CharacterAnimationsResource> Game_CharacterAnimations_None;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_None;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_None;
        public static IHandle<StatusEffectResource> Game_StatusEffects_None;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Note;
        public static IHandle<PngTexture2DResource> Game_Textures_Note;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_NuclearFire;
        public static IHandle<PngTexture2DResource> Game_Textures_NuclearFire;
        public static IHandle<CharacterAnimationsResource> Game_CharacterAnimations_Ogre;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Ogre;
        public static IHandle<PngTexture2DResource> Game_Textures_Ogre;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Ogre;
        public static IHandle<AnimationResource> Game_Animations_OgreAttack;
        public static IHandle<SoundCueResource> Game_SoundCues_OgreBooger;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreBooger01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreBooger02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreBooger03;
        public static IHandle<PngTexture2DResource> Game_Textures_OgreCollision;
        public static IHandle<AnimationResource> Game_Animations_OgreCrouch;
        public static IHandle<SoundCueResource> Game_SoundCues_OgreDeath;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreDeath01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreFart;
        public static IHandle<SoundCueResource> Game_SoundCues_OgreFart;
        /// <summary>
        /// Cue and variant pairs follow one pattern: one SoundCueResource with the stem, then
        /// numbered OggSoundEffect handles. OgreFootstep has 01 and 02.
        /// </summary>
        public static IHandle<SoundCueResource> Game_SoundCues_OgreFootstep;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreFootstep01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreFootstep02;
        public static IHandle<SoundCueResource> Game_SoundCues_OgreGrowl;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreGrowl01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreGrowl02;
        public static IHandle<SoundCueResource> Game_SoundCues_OgreHurt;
        public static IHandle<AnimationResource> Game_Animations_OgreIdle;
        public static IHandle<AnimationResource> Game_Animations_OgreJump;
        public static IHandle<AnimationResource> Game_Animations_OgrePunch;
        public static IHandle<SoundCueResource> Game_SoundCues_OgreSpin;
        public static IHandle<OggSoundEffectResource> Game_Sounds_OgreSpinLoop;
        public static IHandle<AnimationResource> Game_Animations_OgreSwim;
        public static IHandle<AnimationResource> Game_Animations_OgreWalk;
        public static IHandle<PngTexture2DResource> Game_Textures_Orb;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Orb;
        public static IHandle<PngTexture2DResource> Game_Textures_OrbGlowing;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_OrbGlowing;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Orichalcum;
        public static IHandle<PngTexture2DResource> Game_Textures_Orichalcum;
        public static IHandle<PngTexture2DResource> Game_Textures_OrichalcumTile;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_PauseMenu;
        public static IHandle<SoundCueResource> Game_SoundCues_Physical;
        public static IHandle<StatusEffectResource> Game_StatusEffects_Physical;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Physical01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Physical02;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Piranha;
        public static IHandle<PngTexture2DResource> Game_Textures_Piranha;
        public static IHandle<PngTexture2DResource> Game_Textures_Pixeldex;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_PixelInfo;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_PixelListHud;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Pixely;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Plant;
        public static IHandle<PngTexture2DResource> Game_Textures_Plant;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Plastic;
        public static IHandle<PngTexture2DResource> Game_Textures_Plastic;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Player;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_PlayerCamera;
        public static IHandle<PngTexture2DResource> Game_Textures_PlayerCollision;
        public static IHandle<SoundCueResource> Game_SoundCues_PlayerDeath;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerDeath01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerDeath02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerDeath03;
        public static IHandle<SoundCueResource> Game_SoundCues_PlayerFootstep;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerFootstep01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerFootstep02;
        public static IHandle<SoundCueResource> Game_SoundCues_PlayerHeal;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerHeal01;
        public static IHandle<SoundCueResource> Game_SoundCues_PlayerHurt;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerHurt01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerHurt02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerHurt03;
        public static IHandle<SoundCueResource> Game_SoundCues_PlayerJump;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerJump01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerJump02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_PlayerJump03;
        public static IHandle<SoundCueResource> Game_SoundCues_PlayerSplash;
        public static IHandle<StatusEffectResource> Game_StatusEffects_Poison;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Popup;
        public static IHandle<GradientResource> Game_Gradients_QuickSilver;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_QuickSilver;
        public static IHandle<PngTexture2DResource> Game_Textures_QuickSilver;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_RainCloud;
        public static IHandle<PngTexture2DResource> Game_Textures_RainCloud;
        public static IHandle<PngTexture2DResource> Game_Textures_Reddit;
        public static IHandle<PngTexture2DResource> Game_Textures_RedditHover;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Righteous;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Ruby;
        public static IHandle<PngTexture2DResource> Game_Textures_Ruby;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Salt;
        public static IHandle<PngTexture2DResource> Game_Textures_Salt;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_SaltWater;
        public static IHandle<PngTexture2DResource> Game_Textures_SaltWater;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Sand;
        public static IHandle<PngTexture2DResource> Game_Textures_Sand;
        public static IHandle<CloneableResource<Mist.Space>> Game_LevelsSpaces_Sandbox;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_SandStone;
        public static IHandle<PngTexture2DResource> Game_Textures_SandStone;
        public static IHandle<PngTexture2DResource> Game_Textures_SandStoneTile;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Sandstorm;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Sandstorm;
        public static IHandle<PngTexture2DResource> Game_Textures_Sandstorm;
        public static IHandle<SoundCueResource> Game_SoundCues_SandstormCenter;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SandstormCenterLoop;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SandstormLoop;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_ScrollingText;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_SettingCave;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_SettingForest;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_SettingWasteland;
        public static IHandle<GradientResource> Game_Gradients_Shale;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Shale;
        public static IHandle<PngTexture2DResource> Game_Textures_Shale;
        public static IHandle<GradientResource> Game_Gradients_Shield;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Shield;
        public static IHandle<PngTexture2DResource> Game_Textures_Shield;
        public static IHandle<OggSoundEffectResource> Game_Sounds_ShieldLoop;
        public static IHandle<GradientResource> Game_Gradients_ShieldPulse;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Shovel;
        public static IHandle<PngTexture2DResource> Game_Textures_Shovel;
        public static IHandle<OggSoundEffectResource> Game_Sounds_ShovelLoop;
        public static IHandle<PngTexture2DResource> Game_Textures_SideCharacter1;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_SideCharacter1;
        public static IHandle<AnimationResource> Game_Animations_SideCharacter1Idle;
        public static IHandle<AnimationResource> Game_Animations_SideCharacter1Wave;
        public static IHandle<PngTexture2DResource> Game_Textures_SideCharacter2;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_SideCharacter2;
        public static IHandle<AnimationResource> Game_Animations_SideCharacter2Idle;
        public static IHandle<AnimationResource> Game_Animations_SideCharacter2Wave;
        public static IHandle<PngTexture2DResource> Game_Textures_Sign;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SignDialog01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SignDialog02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SignDialog03;
        public static IHandle<SoundCueResource> Game_SoundCues_SignVoice;
        public static IHandle<GradientResource> Game_Gradients_Silt;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Silt;
        public static IHandle<PngTexture2DResource> Game_Textures_Silt;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SlideTemple;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Slug;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_SmallExplosion;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SmallExplosion01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SmallExplosion02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SmallExplosion03;
        public static IHandle<GradientResource> Game_Gradients_Smoke;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Smoke;
        public static IHandle<PngTexture2DResource> Game_Textures_Smoke;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Snow;
        public static IHandle<PngTexture2DResource> Game_Textures_Snow;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_SolidBrick;
        public static IHandle<PngTexture2DResource> Game_Textures_SolidBrick;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_SolidCloud;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_SolidExplosive;
        public static IHandle<PngTexture2DResource> Game_Textures_SolidExplosive;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_SolidStone;
        public static IHandle<PngTexture2DResource> Game_Textures_SolidStone;
        public static IHandle<PngTexture2DResource> Game_Textures_SolidStoneTile;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Song10;
        public static IHandle<GradientResource> Game_Gradients_Spark;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Spark;
        public static IHandle<PngTexture2DResource> Game_Textures_Spark;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SparkLoop;
        public static IHandle<PngTexture2DResource> Game_Textures_SpiderWeb;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Spike;
        public static IHandle<PngTexture2DResource> Game_Textures_Spike;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Splash01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Splash02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Splash03;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Spout;
        public static IHandle<PngTexture2DResource> Game_Textures_Spout;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Steam;
        public static IHandle<PngTexture2DResource> Game_Textures_Steam;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SteamLoop;
        public static IHandle<PngTexture2DResource> Game_Textures_SteamPowered;
        public static IHandle<PngTexture2DResource> Game_Textures_SteamPoweredDemo;
        public static IHandle<PngTexture2DResource> Game_Textures_SteamPoweredDemoHover;
        public static IHandle<PngTexture2DResource> Game_Textures_SteamPoweredHover;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Stone;
        public static IHandle<PngTexture2DResource> Game_Textures_Stone;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_StoneBrick;
        public static IHandle<PngTexture2DResource> Game_Textures_StoneBrick;
        public static IHandle<PngTexture2DResource> Game_Textures_StoneBrickTile;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Styrofoam;
        public static IHandle<PngTexture2DResource> Game_Textures_Styrofoam;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_SubGridStreamer;
        public static IHandle<PngTexture2DResource> Game_Textures_Sun;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Sunny;
        public static IHandle<OggSoundEffectResource> Game_Sounds_SunnyFun;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_SuperHot;
        public static IHandle<PngTexture2DResource> Game_Textures_SuperHot;
        public static IHandle<GradientResource> Game_Gradients_Tar;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Tar;
        public static IHandle<PngTexture2DResource> Game_Textures_Tar;
        /// <summary>
        /// Tar has both a pixel type and a status effect under the same asset name. Category
        /// decides which field is meant, so the full name is needed to pick the right one.
        /// </summary>
        public static IHandle<StatusEffectResource> Game_StatusEffects_Tar;
        public static IHandle<GradientResource> Game_Gradients_TarBubble;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_TarBubble;
        public static IHandle<OggSoundEffectResource> Game_Sounds_TarBubbleLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_TarDirt;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_TarDrop;
        public static IHandle<PngTexture2DResource> Game_Textures_TarDrop;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TarEffect;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_TarFertilizer;
        public static IHandle<GradientResource> Game_Gradients_Technology;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Technology;
        public static IHandle<PngTexture2DResource> Game_Textures_Technology;
        public static IHandle<PngTexture2DResource> Game_Textures_TechnologyTile;
        public static IHandle<GradientResource> Game_Gradients_Teleport;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Teleport;
        public static IHandle<PngTexture2DResource> Game_Textures_Teleport;
        public static IHandle<GradientResource> Game_Gradients_TeleportDust;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_TeleportDust;
        public static IHandle<OggSoundEffectResource> Game_Sounds_TeleportLoop;
        public static IHandle<OggSoundEffectResource> Game_Sounds_TequilaDesert;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Termite;
        public static IHandle<PngTexture2DResource> Game_Textures_Termite;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Thicket;
        public static IHandle<PngTexture2DResource> Game_Textures_Thicket;
        public static IHandle<PngTexture2DResource> Game_Textures_ThicketTile;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Titanium;
        public static IHandle<PngTexture2DResource> Game_Textures_Titanium;
        public static IHandle<PngTexture2DResource> Game_Textures_TitaniumTile;
        public static IHandle<OggSoundEffectResource> Game_Sounds_TitleFun;
        public static IHandle<OggSoundEffectResource> Game_Sounds_TitleOriginal;
        public static IHandle<AnimationResource> Game_Animations_Tobermory;
        public static IHandle<PngTexture2DResource> Game_Textures_Tobermory;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Tobermory;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Torch;
        public static IHandle<PngTexture2DResource> Game_Textures_Torch;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_ToxicWaste;
        public static IHandle<PngTexture2DResource> Game_Textures_ToxicWaste;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Trampoline;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Trampoline;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_Trampoline;
        public static IHandle<PngTexture2DResource> Game_Textures_Trampoline;
        public static IHandle<PngTexture2DResource> Game_Textures_Trigger;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerChangeDialog;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerCreateDoodad;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerCreateDoodadAtTarget;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerCreatePixels;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerCreatePixelsAtTarget;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerDefault;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerDeleteDoodad;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerJukebox;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerLoadLevel;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerOpenDoorWithKeyPixels;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerSecretElement;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerSongCollision;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerSongStartup;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerTarget;
        public static IHandle<PngTexture2DResource> Game_Textures_TriggerTarget;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_TriggerTestForPixels;
        public static IHandle<PngTexture2DResource> Game_Textures_Twitter;
        public static IHandle<PngTexture2DResource> Game_Textures_TwitterHover;
        /// <summary>
        /// UI bordered sprites pair each BorderedSpriteResource with a PngTexture2DResource of the
        /// same name. BorderedSprites sorts before Textures, so the sprite comes first.
        /// </summary>
        public static IHandle<BorderedSpriteResource> Game_BorderedSprites_Ui9Patch;
        public static IHandle<PngTexture2DResource> Game_Textures_Ui9Patch;
        public static IHandle<BorderedSpriteResource> Game_BorderedSprites_UiBar;
        public static IHandle<PngTexture2DResource> Game_Textures_UiBar;
        public static IHandle<BorderedSpriteResource> Game_BorderedSprites_UiButton;
        public static IHandle<PngTexture2DResource> Game_Textures_UiButton;
        public static IHandle<BorderedSpriteResource> Game_BorderedSprites_UiButtonHover;
        public static IHandle<PngTexture2DResource> Game_Textures_UiButtonHover;
        public static IHandle<PngTexture2DResource> Game_Textures_UiCursorHelp;
        public static IHandle<PngTexture2DResource> Game_Textures_UiCursorProjectile;
        public static IHandle<PngTexture2DResource> Game_Textures_UiCursorSolid;
        public static IHandle<PngTexture2DResource> Game_Textures_UiCursorSpray;
        public static IHandle<PngTexture2DResource> Game_Textures_UiHealthBar;
        public static IHandle<PngTexture2DResource> Game_Textures_UiIconDefault;
        public static IHandle<PngTexture2DResource> Game_Textures_UiItemSlotShadowed;
        public static IHandle<PngTexture2DResource> Game_Textures_UiItemSlotShadowedHover;
        public static IHandle<PngTexture2DResource> Game_Textures_UiItemSlotShadowedPressed;
        public static IHandle<PngTexture2DResource> Game_Textures_UiMoreText;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_UiMoreText;
        public static IHandle<BorderedSpriteResource> Game_BorderedSprites_UiTextBox;
        public static IHandle<PngTexture2DResource> Game_Textures_UiTextBox;
        public static IHandle<OggSoundEffectResource> Game_Sounds_Unwelcoming;
        public static IHandle<OggSoundEffectResource> Game_Sounds_UnwelcomingOriginal;
        public static IHandle<GradientResource> Game_Gradients_Uranium;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Uranium;
        public static IHandle<PngTexture2DResource> Game_Textures_Uranium;
        public static IHandle<OggSoundEffectResource> Game_Sounds_UraniumExplosion;
        public static IHandle<PixelSoundEventResource> Game_PixelSoundEvents_UraniumExplosion;
        public static IHandle<OggSoundEffectResource> Game_Sounds_UraniumLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Vacuum;
        public static IHandle<PngTexture2DResource> Game_Textures_Vacuum;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_VacuumHole;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Vine;
        public static IHandle<PngTexture2DResource> Game_Textures_Vine;
        public static IHandle<PngTexture2DResource> Game_Textures_VineTile;
        public static IHandle<GradientResource> Game_Gradients_Virus;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Virus;
        public static IHandle<PngTexture2DResource> Game_Textures_Virus;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Vortex;
        public static IHandle<PngTexture2DResource> Game_Textures_Vortex;
        public static IHandle<OggSoundEffectResource> Game_Sounds_VortexLoop;
        public static IHandle<PngTexture2DResource> Game_Textures_WastelandClouds;
        public static IHandle<PngTexture2DResource> Game_Textures_WastelandGroundBottom;
        public static IHandle<PngTexture2DResource> Game_Textures_WastelandGroundTop;
        public static IHandle<PngTexture2DResource> Game_Textures_WastelandRocks;
        public static IHandle<PngTexture2DResource> Game_Textures_WastelandSky;
        public static IHandle<PngTexture2DResource> Game_Textures_WastelandSun;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Water;
        public static IHandle<PngTexture2DResource> Game_Textures_Water;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WaterLoop;
        public static IHandle<GradientResource> Game_Gradients_WeakAcid;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_WeakAcid;
        public static IHandle<PngTexture2DResource> Game_Textures_WeakAcid;
        public static IHandle<GradientResource> Game_Gradients_WeakAcidAsh;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_WeakAcidAsh;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Web;
        public static IHandle<PngTexture2DResource> Game_Textures_Web;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_WebShot;
        public static IHandle<PngTexture2DResource> Game_Textures_WebShot;
        public static IHandle<GradientResource> Game_Gradients_Wet;
        public static IHandle<GradientResource> Game_Gradients_WetHeavy;
        /// <summary>
        /// Game_Textures_White is separate from Core_Textures_White. Changing one field does not
        /// affect the other.
        /// </summary>
        public static IHandle<PngTexture2DResource> Game_Textures_White;
        public static IHandle<GradientResource> Game_Gradients_Wind;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Wind;
        public static IHandle<PngTexture2DResource> Game_Textures_Wind;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WindLoop;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Wire;
        public static IHandle<PngTexture2DResource> Game_Textures_Wire;
        public static IHandle<CharacterAnimationsResource> Game_CharacterAnimations_Wolf;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_Wolf;
        public static IHandle<PngTexture2DResource> Game_Textures_Wolf;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_Wolf;
        public static IHandle<PngTexture2DResource> Game_Textures_WolfCollision;
        public static IHandle<AnimationResource> Game_Animations_WolfDig;
        public static IHandle<SoundCueResource> Game_SoundCues_WolfFootstep;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfFootstep01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfFootstep02;
        public static IHandle<AnimationResource> Game_Animations_WolfIdle;
        public static IHandle<CloneableResource<Mist.Doodad>> Game_Archetypes_WolfMother;
        public static IHandle<PngTexture2DResource> Game_Textures_WolfMother;
        public static IHandle<SpriteSheetResource> Game_SpriteSheets_WolfMother;
        public static IHandle<PngTexture2DResource> Game_Textures_WolfMotherCollision;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfMotherDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_WolfMotherDeath;
        public static IHandle<SoundCueResource> Game_SoundCues_WolfMotherHurt;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfMotherHurt01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfMotherHurt02;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfMotherHurt03;
        public static IHandle<AnimationResource> Game_Animations_WolfMotherIdle;
        public static IHandle<AnimationResource> Game_Animations_WolfMotherTalk;
        public static IHandle<SoundCueResource> Game_SoundCues_WolfMotherVoice;
        public static IHandle<AnimationResource> Game_Animations_WolfUserIdle;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfVoice01;
        public static IHandle<OggSoundEffectResource> Game_Sounds_WolfVoice02;
        public static IHandle<AnimationResource> Game_Animations_WolfWalk;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_Wood;
        public static IHandle<PngTexture2DResource> Game_Textures_Wood;
        public static IHandle<CloneableResource<Mist.Pixel>> Game_PixelTypes_WoodPlanks;
        public static IHandle<PngTexture2DResource> Game_Textures_WoodPlanks;
        public static IHandle<PngTexture2DResource> Game_Textures_WoodPlankTile;
        /// <summary>
        /// WoodTile comes after WoodPlankTile because "WoodP" sorts before "WoodT". Plain ordinal
        /// text order rules here, not word boundaries.
        /// </summary>
        public static IHandle<PngTexture2DResource> Game_Textures_WoodTile;
#endregion
    }
}
