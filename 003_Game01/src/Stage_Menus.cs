#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using TeltaNex.Events;
using TeltaNex.Entities;
using TeltaNex.Core;
#endregion

namespace Game_01
{
public class Stage_Menus : IEntityEventReportTarget
{
/////////////////////////////
// Constant Member Variables

// Title sequence parameters
const int TITLE_PRESENT_DURATION = 1500;
const int TITLE_SLIDE_DURATION = 1000;
const int TITLE_OFFSET_Y = 175;

// Misc Entity User Tag declarations
const int SCREENQUAD_TITLE = 7461;
const int SCREENQUAD_SUBTITLE = 7462;

// Button parameters
const int BUTTON_SLIDE_DURATION = 1275;

// Advert menu parameters
const int ADVERT_MENU_PRESENT_DURATION = 3500;
const int ADVERT_MENU_SPIN_DURATION = 500;

// Main menu Entity User Tag declarations
const int USERTAG_MAIN_MENU_BUTTON_BASE = 401;
const int USERTAG_MAIN_MENU_ADVENTURE = 401;
const int USERTAG_MAIN_MENU_QUICK_PLAY = 402;
const int USERTAG_MAIN_MENU_CREDITS = 403;
const int USERTAG_MAIN_MENU_QUIT = 404;
const int USERTAG_UNLOCK_FULL_VERSION = 405;
const int USERTAG_MAIN_MENU_BUTTON_OVERLAY_BASE = 7401;
const int USERTAG_MAIN_MENU_WELCOME = 460;
const int USERTAG_MAIN_MENU_WELCOME_SHADOW = 461;

// Realms menu Entity User Tag declarations
const int USERTAG_REALMS_MENU_BUTTON_BASE = 501;
const int USERTAG_REALMS_MENU_REALM_1 = 501;
const int USERTAG_REALMS_MENU_REALM_2 = 502;
const int USERTAG_REALMS_MENU_REALM_3 = 503;
const int USERTAG_REALMS_MENU_REALM_4 = 504;
const int USERTAG_REALMS_MENU_GO_BACK = 510;
const int USERTAG_REALMS_MENU_ACCEPT = 520;
const int USERTAG_REALMS_BUTTON_OUTLINE = 530;
const int USERTAG_REALMS_NAMES_BASE = 541;
const int USERTAG_REALMS_TEXT_UNLOCKED = 561;
const int USERTAG_REALMS_TEXT_UNLOCKED_SHADOW = 562;
const int USERTAG_REALMS_TEXT_MSG_1 = 563;
const int USERTAG_REALMS_TEXT_MSG_1_SHADOW = 564;
const int USERTAG_REALMS_TEXT_MSG_2 = 565;
const int USERTAG_REALMS_TEXT_MSG_2_SHADOW = 566;

// Levels menu Entity User Tag declarations
const int USERTAG_LEVELS_MENU_GO_BACK = 610;
const int USERTAG_LEVELS_MENU_ACCEPT = 620;
const int USERTAG_LEVELS_BUTTON_BASE = 631;
const int USERTAG_LEVELS_LOCKS_BASE = 2691;
const int USERTAG_LEVELS_BUTTON_OUTLINE = 650;
const int USERTAG_LEVELS_LEVELNAME = 2790;
const int USERTAG_LEVELS_LEVELNAME_SHADOW = 2791;
const int USERTAG_LEVELS_LOCKED = 2792;
const int USERTAG_LEVELS_LOCKED_SHADOW = 2793;

// Adventure menu Entity User Tag declarations
const int USERTAG_ADVENTURE_GREETINGS = 22260;
const int USERTAG_ADVENTURE_INPUT_BUTTON = 22261;

// Advert menu Entity User Tag declarations
const int USERTAG_ADVERT_MENU_MODEL = 63950;
const int USERTAG_ADVERT_MENU_MESSAGE_SHADOW = 63970;
const int USERTAG_ADVERT_MENU_MESSAGE = 63971;
const int USERTAG_ADVERT_MENU_INPUT_BUTTON = 63955;

// Credits menu Entity User Tag declarations
const int USERTAG_CREDITS_MENU_INPUT_BUTTON = 64955;

///////////////////////
// Member Variables
private MasterGameController.StageExitCallbackType iStageExitCallback; // Callback to be called once this stage is complete

// Root entity handles for each major element of the menu system
private EntityBase iCommonMenuObjects;
private EntityBase iMainMenuObjects;
private EntityBase iRealmMenuObjects;
private EntityBase iAdventureMenuObjects;
private EntityBase iLevelMenuObjects;
private EntityBase iAdvertMenuObjects;
private EntityBase iCreditsMenuObjects;

private bool iDoMainMenuIntroSequence = true; // If true will play a sequence of animations when the main menu objects are loaded in
private bool iShowAdvert = false;         // If true will display the full version advert before going onto the main menu
private EntityScreenQuad iTitle;              // Screen quad containing the animating title graphic
private EntityScreenQuad iSubTitle;           // Screen quad containing the animating subtitle graphic
private float iButtonTargetX;                 // Target X value for the main menu buttons to slide in to from the left and right
private float iButtonOverlayTargetX;          // Target X value for the main menu button overlays to slide in to from the left and right

// Advert menu stuff
private int iAdvertIndex;                     // Index variable for cycling through advert messages
private EventManager iAdvertEventManager;     // Advert menu objects animation is controlled by a seperate event manager (to allow a smooth spin transition regardless of what other event managers are doing)
private string[] iAdvertMessages = { "UNLOCKING THE FULL GAME WILL REMOVE ALL DEMO RESTRICTIONS", "DISCOVER NEW CHARACTERS AND INCREDIBLE MAGIC SPELLS", "TEST YOUR SKILL OVER 32 AWESOME LEVELS", "COMPETE WITH YOUR FRIENDS FOR THE HIGHEST SCORES", "ADDICTIVE GAMEPLAY THAT WILL KEEP YOU COMING BACK FOR MORE", "UNLOCK THE ULTIMATE PACHINKO EXPERIENCE!" };
private EntityGroup iAdvertTempGroup = new EntityGroup(); // Temporary group to hold the common menu objects while the advert is on
private bool iQuittingGame;                   // If true then the advert is showing immediatly before quitting the game

// Realm menu stuff
private List<EntityPushButton> iRealmButtons = new List<EntityPushButton>(); // List of references to the realm menu push buttons
private List<EntityScreenQuad> iRealmNames = new List<EntityScreenQuad>();   // List of references to the realm name graphics
private int iSelectedRealmIdx;                    // The index of the currently selected realm
private EntityScreenQuad iRealmsButtonOutline;    // Handle to the highlight outline overlay shown over the currently selected realm button
private EntityTextItem iRealmText_Unlocked;       // Handles to text items showing how many more levels are needed to unlock a realm
private EntityTextItem iRealmText_Unlocked_Shadow;
private EntityTextItem iRealmText_Msg_1;          // Handles to each block of text message describing the current realm
private EntityTextItem iRealmText_Msg_1_Shadow;
private EntityTextItem iRealmText_Msg_2;
private EntityTextItem iRealmText_Msg_2_Shadow;
private string[] iRealmDescriptions1 = { "AMBERWOOD FOREST IS A MAGICAL YET HAZARDOUS DOMAIN.", "A COLD AND FOREBODING MOUNTAINTOP HIGH ABOVE THE CLOUDS.", "A TREACHEROUS COASTLINE BATTERED BY A PERPETUAL STORM.", "UNTOLD RICHES AWAIT IN THE CELESTIAL HOME OF THE GODS." }; // Descriptions of each realm
private string[] iRealmDescriptions2 = { "CURSED ORBS AND DEVIOUS TRAPS MAKE THIS AN IDEAL TRAINING GROUND.", "SKILL AND GOOD-FORTUNE ARE NEEDED JUST TO STAY ALIVE.", "UNWARY TRAVELLERS RISK BEING SMASHED ON THE ROCKS.", "FEW MORTALS HAVE MADE IT THIS FAR, AND NONE HAVE SURVIVED." };
private GameplayMessageTicker iRealmNameTicker;   // Ticker used to display each realm name using the chunky pixel font

// Level menu stuff
private List<EntityPushButton> iLevelButtons = new List<EntityPushButton>();   // List of references to each of the levels within this realm
private int iSelectedLevelIdx;                    // The index of the currently selected level
private EntityScreenQuad iLevelsButtonOutline;    // Handle to the highlight outline overlay shown over the currently selected level button
private EntityTextItem iLevelName;                // Handles to text items showing the current level name
private EntityTextItem iLevelNameShadow;
private EntityTextItem iLockedText;               // Handles to text items saying the level is locked
private EntityTextItem iLockedTextShadow;

// Adventure menu stuff
private EntityTextItem iGreetingsText;            // Handle to text item greeting the currently signed in gamer
private EntityPushButton iAdventureInputButton;   // Handle to the input button push button object

// Advert menu stuff
private Entity3DTransform iAdvertModelTransform;  // Handles to the main menu item (3D transform prim that spins the crazy rollerz logo in the advert menu)
private EntityTextItem iAdvertMessageShadow;      // Handles to the text item containing the advert messages
private EntityTextItem iAdvertMessage;
private EntityPushButton iAdvertInputButton;      // Push button that appears when the user selects quit game, goes to market place

// Credits menu stuff
private EntityPushButton iCreditsInputButton;     // Push button that appears when the user selects the credits menu, this on returns to the main menu


///////////////////////
// Methods

// Constructor
public Stage_Menus(MasterGameController.StageExitCallbackType aStageExitCallback, bool aShowAdvert)
{
    // Cache the callback
    iStageExitCallback = aStageExitCallback;

    // Cache whether we want to show the advert upon entering the video game
    iShowAdvert = aShowAdvert;

	// Load up the realms, levels and adventure menu objects in static form then cache the abstract nodes for later user
	EntityGroup templateRoot = new EntityGroup();
    string fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Realms Menu Objects.xml";
	EntityBase.loadHierarchyFromFile(templateRoot, fullFilepath);
    fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Levels Menu Objects.xml";
	EntityBase.loadHierarchyFromFile(templateRoot, fullFilepath);
    fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Adventure Menu Objects.xml";
	EntityBase.loadHierarchyFromFile(templateRoot, fullFilepath);
	Globals.CurrentSceneGraph.addChild(templateRoot);
	// The realm, level and adventure hierarchies are loaded once and then deleted straight away.
	// The constructor does this as a warm-up, and each menu loads its own copy later.
	templateRoot.flagForDelete();

    // Clear the screen and start the common menu objects loading seqence
    fullFilepath = Globals.SceneGraphPath;
    fullFilepath += "Common Menu Objects.xml";
    // Loading the common objects is asynchronous. The rest of startup continues in
    // commonObjectsLoadCompleteCB.
    CoreController.loadHierarchyFromFile(Globals.CurrentSceneGraph, fullFilepath, new LoadJob.LoadCompleteCallbackType(commonObjectsLoadCompleteCB), null);
}

// Callback triggered once the common menu objects (background picture) have been loaded
public void commonObjectsLoadCompleteCB(ref EntityBase aFirstEntity, object aUserData)
{
    // Cache a reference to the loaded common objects
    iCommonMenuObjects = aFirstEntity;

	// Reset gamer's rich presence
    foreach (SignedInGamer si in SignedInGamer.SignedInGamers) { si.Presence.PresenceMode = GamerPresenceMode.AssemblingSpheres; }

    // Check if we want to show the full version advert upon entering the game
    if (iShowAdvert)
    {
        doAdvertMenu();
    }
    else
    {
        // Show the common objects and kick off the iris fade sequence
        CoreController.startFadeScreenSequence(CoreController.FadeScreenDirection.FadeScreenDirectionIn, ADVERT_MENU_SPIN_DURATION, new CoreController.FadeCompleteCallbackType(fadeInComplete));

	    // Play the menu music
	    MasterGameController.Audio.Music_Menus.play();

	    // Set the game window to the fullscreen mode (if not already)
        CoreController.ForceGameWindowBorders = false;

	    // Show main menu
	    doMainMenu();
    }
}

// Callback to trigger the speaking of Voc_Orbyx after the fade in transition has completed
private void fadeInComplete()
{
    MasterGameController.Audio.Voc_Orbyx.play();
}


/////////////////////////////
//
// Main menu handling
//
/////////////////////////////

// Remove the unlock full version button and close up the gap it leaves
private void removeMainMenuAdvertButton()
{
    List<EntityBase> entities = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_UNLOCK_FULL_VERSION, ref entities);
    if (entities.Count > 0) { entities[0].flagForDelete(); }

    List<EntityBase> entities_temp = new List<EntityBase>();
    // This removes overlay 7405, the overlay that belongs to the unlock button, together with its
    // text items tagged 7479 and 7480.
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_OVERLAY_BASE + 4, ref entities_temp);
    if (entities_temp.Count > 0) { entities_temp[0].flagForDelete(); }

    List<EntityBase> entities_temp3 = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(7479, ref entities_temp3);
    if (entities_temp3.Count > 0) { entities_temp3[0].flagForDelete(); }

    List<EntityBase> entities_temp4 = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(7480, ref entities_temp4);
    if (entities_temp4.Count > 0) { entities_temp4[0].flagForDelete(); }

    float buttonYSpacing = 20.0f;

    // Buttons 1 to 3 are shifted down by i * 20 pixels, giving offsets of 20, 40 and 60, to spread
    // them over the space the removed fifth button left. Button 0 stays where it is.
    for (int i = 1; i < 4; ++i)
    {
        List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_BASE + i, ref tempEntity);
        EntityPushButton lButton = (EntityPushButton)tempEntity[0];
        // Each button lookup assumes the tag exists in the loaded scene. Indexing element 0 of an
        // empty result would throw.
        lButton.Data.ScreenQuad.Position.X = lButton.Data.ScreenQuad.Position.X;
        lButton.Data.ScreenQuad.Position.Y = lButton.Data.ScreenQuad.Position.Y + (i * buttonYSpacing);
        lButton.Data.ScreenQuad.flagForRebuild();

        List<EntityBase> tempEntity2 = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_OVERLAY_BASE + i, ref tempEntity2);
        EntityScreenQuad lButton2 = (EntityScreenQuad)tempEntity2[0];
        lButton2.Data.ScreenQuad.Position.X = lButton2.Data.ScreenQuad.Position.X;
        lButton2.Data.ScreenQuad.Position.Y = lButton2.Data.ScreenQuad.Position.Y + (i * buttonYSpacing);
        lButton2.Data.ScreenQuad.flagForRebuild();

        List<EntityBase> tempEntity3 = new List<EntityBase>();
        // Tags 7472-7474 and 7476-7478 are the text items matching buttons 1 to 3. They move by
        // the same offset so they stay aligned with their buttons.
        Globals.CurrentSceneGraph.findDescendantsByUserTag(7471 + i, ref tempEntity3);
        ((EntityTextItem)tempEntity3[0]).Data.ScreenQuad.Position.X = ((EntityTextItem)tempEntity3[0]).Data.ScreenQuad.Position.X;
        ((EntityTextItem)tempEntity3[0]).Data.ScreenQuad.Position.Y = ((EntityTextItem)tempEntity3[0]).Data.ScreenQuad.Position.Y + (i * buttonYSpacing);

        List<EntityBase> tempEntity4 = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(7475 + i, ref tempEntity4);
        ((EntityTextItem)tempEntity4[0]).Data.ScreenQuad.Position.X = ((EntityTextItem)tempEntity4[0]).Data.ScreenQuad.Position.X;
        ((EntityTextItem)tempEntity4[0]).Data.ScreenQuad.Position.Y = ((EntityTextItem)tempEntity4[0]).Data.ScreenQuad.Position.Y + (i * buttonYSpacing);

    }


}

// Start main menu
private void doMainMenu()
{
	// Reset gamer's rich presence
    foreach (SignedInGamer si in SignedInGamer.SignedInGamers) { si.Presence.PresenceMode = GamerPresenceMode.AssemblingSpheres; }

	// Hide the mouse cursor
	Globals.MouseInputHandler.CursorVisible = false;

    // start the music
    MasterGameController.Audio.Music_Menus.play();
    

	// Load up the main menu's objects in static form
	string fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Main Menu Objects.xml";
	iMainMenuObjects = EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, fullFilepath);

    // The unlock button must be removed before the intro pulls buttons off screen, since the intro
    // loops over only four buttons when not in trial mode.
    if (!Guide.IsTrialMode)
    {
        removeMainMenuAdvertButton();
    }

	// Start rolling in the screen objects
    if (iDoMainMenuIntroSequence)
    {
        startTitlePresentSequence();
        // The intro animation plays only the first time the main menu is shown. Later returns to
        // the menu wire up the buttons at once.
        iDoMainMenuIntroSequence = false;
    }
    else
    {
        initialiseMainMenuObjects();
    }
}

// Start playing the intro animation by pulling the title and buttons off screen
public void startTitlePresentSequence()
{
    // There are five main menu buttons in trial mode. Outside trial mode the fifth (unlock full
    // version, tag 405) is removed, so the loops stop at four.
    int noButtons = 5; if (!Guide.IsTrialMode) { noButtons--; }

    for (int i = 0; i < noButtons; ++i)
    {
        List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_BASE + i, ref tempEntity);
        EntityPushButton lButton = (EntityPushButton)tempEntity[0];

        // Every button is assumed to share the same resting X, so only the last button's value
        // survives in this field. startButtonSlideSequence slides all of them back to it.
        iButtonTargetX = lButton.Data.ScreenQuad.Position.X;
        // Even-indexed buttons are parked off the left edge and odd-indexed ones off the right, so
        // the buttons slide in from alternating sides.
        if ((i % 2) == 0)
        {
            lButton.Data.ScreenQuad.Position.X = -400.0f - lButton.Data.ScreenQuad.Width;
        }
        else
        {
            lButton.Data.ScreenQuad.Position.X = 1200.0f + lButton.Data.ScreenQuad.Width;
        }
        lButton.Data.ScreenQuad.flagForRebuild();
    }

    for (int i = 0; i < noButtons; ++i)
    {
        List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_OVERLAY_BASE + i, ref tempEntity);
        EntityScreenQuad lButton = (EntityScreenQuad)tempEntity[0];

        iButtonOverlayTargetX = lButton.Data.ScreenQuad.Position.X;
        if ((i % 2) == 0)
        {
            lButton.Data.ScreenQuad.Position.X = -400.0f - lButton.Data.ScreenQuad.Width;
        }
        else
        {
            lButton.Data.ScreenQuad.Position.X = 1200.0f + lButton.Data.ScreenQuad.Width;
        }
        lButton.Data.ScreenQuad.flagForRebuild();
     }
	 
    List<EntityBase> lTitles = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(SCREENQUAD_TITLE, ref lTitles);
    iTitle = (EntityScreenQuad)lTitles[0];
    List<EntityBase> lSubTitles = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(SCREENQUAD_SUBTITLE, ref lSubTitles);
    iSubTitle = (EntityScreenQuad)lSubTitles[0];

    // Hide the text items
    for (int tag = 7471; tag <= 7480; ++tag) 
    {
        List<EntityBase> lEntities = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(tag, ref lEntities);
        if (lEntities.Count > 0) { ((EntityTextItem)lEntities[0]).Base_Data.Visible = false; }
    }
	
	// Pull the title and sub title graphics off screen
    iTitle.Data.ScreenQuad.Position.Y = iTitle.Data.ScreenQuad.Position.Y + TITLE_OFFSET_Y;
    iTitle.Data.ScreenQuad.flagForRebuild();
    iSubTitle.Data.ScreenQuad.Position.Y = iSubTitle.Data.ScreenQuad.Position.Y + TITLE_OFFSET_Y;
    iSubTitle.Data.ScreenQuad.flagForRebuild();

    Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(endTitlePresentSequence)), TITLE_PRESENT_DURATION);
}

// Bring the title and sub title graphics into view then start the button slide sequence after a 0.25 second delay
public void endTitlePresentSequence(EntityBase aEntity, EventBase aEvent)
{
	// Make the title and sub title slide in
    iTitle.Data.ScreenQuad.moveTo(new Vector2(iTitle.Data.ScreenQuad.Position.X, iTitle.Data.ScreenQuad.Position.Y - TITLE_OFFSET_Y), TITLE_SLIDE_DURATION, ValueModifier.InterpolationStyleType.Sinusoidal);
    iSubTitle.Data.ScreenQuad.moveTo(new Vector2(iSubTitle.Data.ScreenQuad.Position.X, iSubTitle.Data.ScreenQuad.Position.Y - TITLE_OFFSET_Y), TITLE_SLIDE_DURATION, ValueModifier.InterpolationStyleType.Sinusoidal);

    // The buttons start sliding a quarter of the way into the title slide, which is 1000 / 4 = 250
    // ms.
    Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(startButtonSlideSequence)), TITLE_SLIDE_DURATION / 4);
}

// Start the sequence of main menu buttons sliding into shot from off screen
public void startButtonSlideSequence(EntityBase aEntity, EventBase aEvent)
{
    GameWindowPosition lPos = new GameWindowPosition();

    int noButtons = 5; if (!Guide.IsTrialMode) { noButtons--; }

    for (int i = 0; i < noButtons; ++i)
    {
        List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_BASE + i, ref tempEntity);
        EntityPushButton lButton = (EntityPushButton)tempEntity[0];

        lPos.X = iButtonTargetX;
        lPos.Y = lButton.Data.ScreenQuad.Position.Y;
        lButton.Data.ScreenQuad.moveTo(lPos.Position, BUTTON_SLIDE_DURATION, ValueModifier.InterpolationStyleType.Sinusoidal);
    } 

    for (int i = 0; i < noButtons; ++i)
    {
        List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_OVERLAY_BASE + i, ref tempEntity);
        EntityScreenQuad lButton = (EntityScreenQuad)tempEntity[0];

        lPos.X = iButtonOverlayTargetX;
        lPos.Y = lButton.Data.ScreenQuad.Position.Y;
        lButton.Data.ScreenQuad.moveTo(lPos.Position, BUTTON_SLIDE_DURATION, ValueModifier.InterpolationStyleType.Sinusoidal);
    }

    // This is timed to match the button slide duration, so the text overlays reappear and input is
    // wired only after the buttons have arrived.
    Globals.EventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(endButtonSlideSequence)), BUTTON_SLIDE_DURATION);
    MasterGameController.Audio.Sfx_ZoomCameraA.play();
}

// Complete the intro sequence and allow the player to select something from the main menu
public void endButtonSlideSequence(EntityBase aEntity, EventBase aEvent)
{
    MasterGameController.Audio.Sfx_ZoomCameraB.play();


    for (int tag = 7471; tag <= 7480; ++tag)
    {
        List<EntityBase> lEntities = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(tag, ref lEntities);
        if(lEntities.Count > 0) { ((EntityTextItem)lEntities[0]).Base_Data.Visible = true; }
    }

    initialiseMainMenuObjects();
}

// Kill off the main menu screen objects
private void closeMainMenu()
{
	// Close the screen objects and unregsiter the undo quit world bound event
	iMainMenuObjects.flagForDelete();
	iMainMenuObjects = null;

    // Clearing the push-button mesh stops gamepad navigation from driving buttons that are being
    // deleted. The next menu's initialise step builds a new mesh.
    Globals.CurrentPushButtonMesh = null;
}


/////////////////////////////
//
// Realms menu handling
//
/////////////////////////////

// Open realms menu
private void doRealmMenu()
{
    // Gamer data is loaded before the realm menu is built, because lock state and unlocked counts
    // are read from CurrentGamerData.
    MasterGameController.getGamerData(new MasterGameController.GetGamerDataCallbackType(getGamerDataCompleteCB_QuickPlay));
}

// Callback triggered when gamer data has been loaded in from an XML file
public void getGamerDataCompleteCB_QuickPlay()
{
	// Load up the realms menu's objects in static form
	string fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Realms Menu Objects.xml";
	iRealmMenuObjects = EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, fullFilepath);

	// Initialises references and pushbutton mesh, etc.
	initialiseRealmMenuObjects();
}

// Close realms menu
private void closeRealmMenu()
{
	// Close the realm menu screen objects and unregsiter the undo quit world bound event
	iRealmMenuObjects.flagForDelete();
	iRealmMenuObjects = null;
    // The ticker is created in initialiseRealmMenuObjects and has to be disposed here, because
    // each visit to the realm menu creates a fresh one.
    iRealmNameTicker.dispose();
    iRealmNameTicker = null;

    Globals.CurrentPushButtonMesh = null;
}


/////////////////////////////
//
// Levels menu handling
//
/////////////////////////////

// Open levels menu
private void doLevelMenu(int aRealmIdx)
{
	// Load up the levels menu's objects in static form
	string fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Levels Menu Objects.xml";
	iLevelMenuObjects = EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, fullFilepath);

	// Initialises references and pushbutton mesh, etc.
	initialiseLevelMenuObjects(aRealmIdx);
}

// Close levels menu
private void closeLevelMenu()
{
	// Close the level menu screen objects and unregsiter the undo quit world bound event
	iLevelMenuObjects.flagForDelete();
	iLevelMenuObjects = null;

    Globals.CurrentPushButtonMesh = null;
}


/////////////////////////////
//
// Adventure menu handling
//
/////////////////////////////

// Open adventure menu
private void doAdventureMenu()
{
    MasterGameController.getGamerData(new MasterGameController.GetGamerDataCallbackType(getGamerDataCompleteCB_Adventure));
}

// Quickly start the next adventure section level
private void startNextAdventureLevel()
{
    // Set the quick play mode flag to false
    MasterGameController.QuickPlayMode = false;

    // Jump into the next level of the adventure directly
    doStartGameplay(MasterGameController.CurrentGamerData.TotalLevelsUnlocked);
}

// Callback triggered when gamer data has been loaded in from an XML file
public void getGamerDataCompleteCB_Adventure()
{
    // Check if there are more levels unlocked (in total) than the first level in the adventure
    if (MasterGameController.CurrentGamerData.TotalLevelsUnlocked > 1)
    {
        startNextAdventureLevel();
    }
    else
    {
	    // Load up the adventure menu's objects in static form
	    string fullFilepath = Globals.SceneGraphPath;
	    fullFilepath += "Adventure Menu Objects.xml";
	    iAdventureMenuObjects = EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, fullFilepath);

	    // Initialises references and pushbutton mesh, etc.
	    initialiseAdventureMenuObjects();

        // Pause the menu music and start the intro music and voice track
        MasterGameController.Audio.Music_Menus.pause();
        MasterGameController.Audio.Music_Intro.play();
        MasterGameController.Audio.Voc_Intro.play();
    }
}

// Close adventure menu
private void closeAdventureMenu()
{
    // Resume the menu music and stop the intro music and voice track
    MasterGameController.Audio.Music_Menus.resume();
    MasterGameController.Audio.Music_Intro.stop();
    MasterGameController.Audio.Voc_Intro.stop();

	// Close the adventure menu screen objects and unregsiter the undo quit world bound event
	iAdventureMenuObjects.flagForDelete();
	iAdventureMenuObjects = null;

    Globals.CurrentPushButtonMesh = null;
}


/////////////////////////////
//
// Advert menu handling
//
/////////////////////////////

// Open advert menu
private void doAdvertMenu()
{
    // Create a dedicated event manager for the advert animation
    iAdvertEventManager = new EventManager();
    // The manager has to be registered in ManagedEventManagers for its scheduled events to fire.
    // clearAdvertEventManager removes it again.
    EventManager.ManagedEventManagers.Add(iAdvertEventManager);

    // Put the common objects into the advert menu temp group
    if (iCommonMenuObjects != null)
    {
        // The common objects are moved under a temporary group that is not in the scene graph,
        // which hides them while the advert is showing. closeAdvertMenu adds them back.
        iAdvertTempGroup.addChild(iCommonMenuObjects);
    }

    // Play advert menu music
    MasterGameController.Audio.Music_Menus.stop();
    MasterGameController.Audio.Music_AdvertMenu.play();

	// Load up the advert menu's objects in static form
	string fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Advert Menu Objects.xml";
	iAdvertMenuObjects = EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, fullFilepath);

	// Initialises references and pushbutton mesh, etc.
	initialiseAdvertMenuObjects();

    // Turn down the bloom
    if (Globals.BloomEffect != null)
    {
        Globals.BloomEffect.moveTo(5, 10, ValueModifier.InterpolationStyleType.Linear);
    }

    // Set background colour
    Globals.CurrentViewportSettings.BackColour = new Color(27, 30, 83);

    // Start cycling through the advert menu spinning sequence
    iAdvertIndex = 0;
    // Calling the stop handler directly shows message 0 at once and starts the present/spin loop,
    // without waiting for a timer.
    stopAdvertMenuSpinning(null, null);
}

// Event hook to stop the advert model spinning and show the next advert message
public void stopAdvertMenuSpinning(EntityBase aEntity, EventBase aEvent)
{
    // Once the full version has been bought, the next tick of the spin cycle closes the advert by
    // itself instead of rotating to another message.
    if (!Guide.IsTrialMode)
    {
        clearAdvertEventManager();
        doCloseAdvertMenu();
        return;
    }

    // Check that the advert menu object is still valid before going on
    if (iAdvertMenuObjects != null)
    {
	    // Stopping spinning and set to the desired orientation
        iAdvertModelTransform.RotationSpeed = 0;
        // The model is snapped to a fixed rotation of Pi/3 radians (60 degrees) per message index.
        // For example, index 2 gives -120 degrees, so every rest angle is exact no matter how long
        // the spin ran.
        iAdvertModelTransform.iTransform.setRotation(Vector3.UnitY, -iAdvertIndex * (MathHelper.Pi / 3.0f));

        // Switch advert message
        iAdvertMessage.Data.Text = iAdvertMessages[iAdvertIndex];
        iAdvertMessageShadow.Data.Text = iAdvertMessage.Data.Text;

        // Cycle the advert index through the messages
        iAdvertIndex++;
        // This wraps at the literal 6, which must equal iAdvertMessages.Length. Adding a message
        // without changing this number would leave the extra message unshown.
        if (iAdvertIndex == 6) { iAdvertIndex = 0; }

        // The advert runs on its own event manager, so its present/spin loop keeps going whatever
        // the global manager is doing. The loop ends when iAdvertMenuObjects is null or the
        // manager is cleared.
        iAdvertEventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(startAdvertMenuSpinning)), ADVERT_MENU_PRESENT_DURATION);
    }
}

// Event hook to spin the model anticlockwise
public void startAdvertMenuSpinning(EntityBase aEntity, EventBase aEvent)
{
    // Check that the advert menu object is still valid before going on
    if (iAdvertMenuObjects != null)
    {
		// Start spinning 60 degrees fast in the anti clockwise direction
        iAdvertModelTransform.RotationSpeed = -120.0f;

        iAdvertEventManager.scheduleEvent(new EventTimerExpiry(this, new EventBase.EventCallbackType(stopAdvertMenuSpinning)), ADVERT_MENU_SPIN_DURATION);
    }
}

// Remove advert menu events from event queue
private void clearAdvertEventManager()
{
    iAdvertEventManager.clearEventQueue();
    EventManager.ManagedEventManagers.Remove(iAdvertEventManager);
    iAdvertEventManager = null;
}

// Close advert menu
private void closeAdvertMenu()
{
	// Close the advert menu screen objects
	iAdvertMenuObjects.flagForDelete();
	iAdvertMenuObjects = null;

    // Put the common menu objects back into the world 
    if (iCommonMenuObjects != null && iAdvertTempGroup.Children.Count > 0)
    {
        Globals.CurrentSceneGraph.addChild(iCommonMenuObjects);
    }

    Globals.CurrentPushButtonMesh = null;

    // Turn up the bloom again
    if (Globals.BloomEffect != null)
    {
        Globals.BloomEffect.moveTo(6, 10, ValueModifier.InterpolationStyleType.Linear);
    }

    // Stop the advert menu music
    MasterGameController.Audio.Music_AdvertMenu.stop();

    // Set background colour back
    Globals.CurrentViewportSettings.BackColour = Color.Black;
    
    // Check if we are quitting the game, in which case do so 
    if (iQuittingGame)
    {
        doQuitGame();
    }
}

/////////////////////////////
//
// Credits menu handling
//
/////////////////////////////

// Open credits menu
private void doCreditsMenu()
{
    // Credits music
    MasterGameController.Audio.Music_Menus.stop();
    MasterGameController.Audio.Music_AdvertMenu.play();

	// Load up the credits menu's objects in static form
	string fullFilepath = Globals.SceneGraphPath;
	fullFilepath += "Credits Menu Objects.xml";
	iCreditsMenuObjects = EntityBase.loadHierarchyFromFile(Globals.CurrentSceneGraph, fullFilepath);

	// Initialises references and pushbutton mesh, etc.
	initialiseCreditsMenuObjects();

    // Turn down the bloom for the credits flick
    if (Globals.BloomEffect != null)
    {
        Globals.BloomEffect.moveTo(5, 10, ValueModifier.InterpolationStyleType.Linear);
    }
}

// Close credits menu
private void closeCreditsMenu()
{
	// Close the credits menu screen objects
	iCreditsMenuObjects.flagForDelete();
	iCreditsMenuObjects = null;

    Globals.CurrentPushButtonMesh = null;

    // Turn up the bloom again
    if (Globals.BloomEffect != null)
    {
        Globals.BloomEffect.moveTo(6, 10, ValueModifier.InterpolationStyleType.Linear);
    }

    // Stop the credits music
    MasterGameController.Audio.Music_AdvertMenu.stop();
}


/////////////////////////////
//
// Misc menu handling
//
/////////////////////////////

// Quit game
private void doQuitGame()
{
    // The advert is shown once before quitting, and only in trial mode. Setting iQuittingGame
    // first means the second call, made from closeAdvertMenu, takes the else branch and really
    // exits.
    if (Guide.IsTrialMode && !iQuittingGame)
    {
        // Set the quit game flag to true
        iQuittingGame = true;

        // Show advert menu before quitting
        doAdvertMenu();
    }
    else
    {
        // Close UI
	    iCommonMenuObjects.flagForDelete();

	    // Stop music
	    MasterGameController.Audio.Music_Menus.stop();

	    // Perform callback
	    iStageExitCallback(null);
    }
}

// Start normal gameplay
private void doStartGameplay(int aSelectedLevelIdx)
{
	// Stop music
	MasterGameController.Audio.Music_Menus.stop();

	// Close UI
	iCommonMenuObjects.flagForDelete();

	// Perform callback
	iStageExitCallback(aSelectedLevelIdx); // This says: "do gameplay with the selected gameboard index". The gameboard index is the same as the level index for this menu system.
}


/////////////////////////////
//
// Selection handling
//
/////////////////////////////

private void selectRealm(int aRealmIdx)
{
    // Check we've got something to select first of all (i.e. that the current menu window is actually shown)
    if (iRealmsButtonOutline == null) { return; }

    // Move the realm menu button highlight outline into position over the new realm button
    iRealmsButtonOutline.Data.ScreenQuad.Position.set(new Vector2(iRealmButtons[aRealmIdx].Data.ScreenQuad.Position.X - 6.0f, iRealmButtons[aRealmIdx].Data.ScreenQuad.Position.Y - 6.0f));
    iRealmsButtonOutline.Data.ScreenQuad.flagForRebuild();

    // Update realm name and descriptions
    iRealmNameTicker.clearBuffer();
    // Clearing the buffer first means only the newly hovered realm name scrolls, rather than
    // queuing after the previous one.
    iRealmNameTicker.addMessage(iRealmNames[aRealmIdx], 250, -1, 250, false);
    iRealmText_Msg_1.Data.Text = iRealmDescriptions1[aRealmIdx];
    iRealmText_Msg_1_Shadow.Data.Text = iRealmText_Msg_1.Data.Text;
    iRealmText_Msg_2.Data.Text = iRealmDescriptions2[aRealmIdx];
    iRealmText_Msg_2_Shadow.Data.Text = iRealmText_Msg_2.Data.Text;

    // Update the levels unlocked textstring
    iSelectedRealmIdx = aRealmIdx;
    // Any positive count of levels still needed marks the realm as locked. Zero means it is open
    // and shows how many of its 8 levels are unlocked.
    if (MasterGameController.CurrentGamerData.levelsToUnlockRealm(aRealmIdx) > 0)
    {
        iRealmText_Unlocked.Data.Text = "LOCKED : You must complete " + MasterGameController.CurrentGamerData.levelsToUnlockRealm(aRealmIdx).ToString() + " more levels in Adventure mode to unlock this realm.";
    }
    else
    {
        iRealmText_Unlocked.Data.Text = "Realm levels unlocked : " + MasterGameController.CurrentGamerData.RealmLevelsUnlocked[aRealmIdx].ToString() + " of 8";
    }
    iRealmText_Unlocked_Shadow.Data.Text = iRealmText_Unlocked.Data.Text;
}

private void selectLevel(int aLevelIdx)
{
    // Check we've got something to select first of all (i.e. that the current menu window is actually shown)
    if (iLevelsButtonOutline == null) { return; }

    // Move the level menu button highlight outline into position over the new level button
    iLevelsButtonOutline.Data.ScreenQuad.Position.set(new Vector2(iLevelButtons[aLevelIdx].Data.ScreenQuad.Position.X - 6.0f, iLevelButtons[aLevelIdx].Data.ScreenQuad.Position.Y - 6.0f));
    iLevelsButtonOutline.Data.ScreenQuad.flagForRebuild();

    // Update level name text
    iSelectedLevelIdx = aLevelIdx;
    // Level names are stored flat, 8 per realm. For example, realm 1 level 2 reads entry 1*8 + 2 =
    // 10 and is shown as "Level 2-3".
    iLevelName.Data.Text = "Level " + (iSelectedRealmIdx + 1).ToString() + "-" + (iSelectedLevelIdx + 1).ToString() + " - " + MasterGameController.LevelNames[(iSelectedRealmIdx * 8) + iSelectedLevelIdx];
    iLevelNameShadow.Data.Text = iLevelName.Data.Text;

    // Show/hide the locked off text
	if (iSelectedLevelIdx < MasterGameController.CurrentGamerData.RealmLevelsUnlocked[iSelectedRealmIdx])
	{
		iLockedText.Base_Data.Visible = false;
        iLockedTextShadow.Base_Data.Visible = false;
	}
	else
	{
		iLockedText.Base_Data.Visible = true;
        iLockedTextShadow.Base_Data.Visible = true;
	}
}



/////////////////////////////
//
// Menu initialisation
//
/////////////////////////////

// Initialise references, create gampead mesh
private void initialiseMainMenuObjects()
{
	// Main menu text
    EntityTextItem welcomeText = null;
    EntityTextItem welcomeShadowText = null;
    List<EntityBase> lWelcomeTexts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_WELCOME, ref lWelcomeTexts);
	welcomeText = (EntityTextItem)lWelcomeTexts[0];
    List<EntityBase> lWelcomeShadowTexts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_WELCOME_SHADOW, ref lWelcomeShadowTexts);
	welcomeShadowText = (EntityTextItem)lWelcomeShadowTexts[0];
	welcomeText.Data.Text = "Greetings.";
    string signedInGamerTag = CoreController.getSignedInGamerTag();
    welcomeText.Data.Text = "Loaded profile: " + signedInGamerTag;
    welcomeShadowText.Data.Text = welcomeText.Data.Text;
	
	// Create gamepad menu
	Globals.CurrentPushButtonMesh = new PushButtonMesh();
	PushButtonMesh.Node lRootNode = null;
	PushButtonMesh.Node lLastNode = null;

    int noButtons = 5; if (!Guide.IsTrialMode) { noButtons--; }

	// The buttons form a vertical ring: down from the last wraps to the first, and up from the
	// first goes to the last.
	for(int i = 0; i < noButtons; ++i)
	{		
		// Get a reference to this entity
		List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_MAIN_MENU_BUTTON_BASE + i, ref tempEntity);
		tempEntity[0].EventReportTarget = this;
		EntityPushButton lButton = (EntityPushButton)tempEntity[0];
		
		// Create a pushbutton mesh node from it
		PushButtonMesh.Node lMeshNode = new PushButtonMesh.Node(lButton);
		
		// Insert into linked list as appropriate
		if(lLastNode == null)
		{
			Globals.CurrentPushButtonMesh.CurrentNode = lMeshNode;
			lRootNode = lMeshNode;			
		}
		else
		{
			lLastNode.Neighbour_Below = lMeshNode;
			lMeshNode.Neighbour_Above = lLastNode;
			lMeshNode.Neighbour_Below = lRootNode;
			lRootNode.Neighbour_Above = lMeshNode;			
		}	
		
		lLastNode = lMeshNode;		
	}		
}

// Initialise references, create gampead mesh
private void initialiseRealmMenuObjects()
{
	// Create gamepad menu
	Globals.CurrentPushButtonMesh = new PushButtonMesh();
	PushButtonMesh.Node lRootNode = null;
	PushButtonMesh.Node lLastNode = null;

	// Get a reference to the realm selection highlight outline
    List<EntityBase> lOutlines = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_BUTTON_OUTLINE, ref lOutlines);
	iRealmsButtonOutline = (EntityScreenQuad)lOutlines[0];

	// Fill lists of realm buttons
    iRealmButtons.Clear();
    for (int i = 0; i < 4; ++i)
    {
	    // Get a reference to the realm button entity
	    List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_MENU_BUTTON_BASE + i, ref tempEntity);
	    tempEntity[0].EventReportTarget = this;
	    EntityPushButton lButton = (EntityPushButton)tempEntity[0];

	    // Add it to the list
        iRealmButtons.Add(lButton);
	    
	    // Create a pushbutton mesh node from it
	    PushButtonMesh.Node lMeshNode = new PushButtonMesh.Node(lButton);
	    
	    // Insert into linked list as appropriate
	    if(lLastNode == null)
	    {
		    Globals.CurrentPushButtonMesh.CurrentNode = lMeshNode;
		    lRootNode = lMeshNode;			
	    }
	    else
	    {
		    // The realm buttons form a horizontal ring that wraps left and right.
		    lLastNode.Neighbour_Right = lMeshNode;
		    lMeshNode.Neighbour_Left = lLastNode;
		    lMeshNode.Neighbour_Right = lRootNode;
		    lRootNode.Neighbour_Left = lMeshNode;			
	    }	
	
	    lLastNode = lMeshNode;		
    }


    // Get the realm locked text
    List<EntityBase> lUnlockedTexts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_TEXT_UNLOCKED, ref lUnlockedTexts);
    iRealmText_Unlocked = (EntityTextItem)lUnlockedTexts[0];

    List<EntityBase> lUnlockedShadowTexts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_TEXT_UNLOCKED_SHADOW, ref lUnlockedShadowTexts);
    iRealmText_Unlocked_Shadow = (EntityTextItem)lUnlockedShadowTexts[0];

    // Get the realm description text strings
    List<EntityBase> lMsg1Texts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_TEXT_MSG_1, ref lMsg1Texts);
    iRealmText_Msg_1 = (EntityTextItem)lMsg1Texts[0];

    List<EntityBase> lMsg1ShadowTexts= new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_TEXT_MSG_1_SHADOW, ref lMsg1ShadowTexts);
    iRealmText_Msg_1_Shadow = (EntityTextItem)lMsg1ShadowTexts[0];

    List<EntityBase> lMsg2Texts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_TEXT_MSG_2, ref lMsg2Texts);
    iRealmText_Msg_2 = (EntityTextItem)lMsg2Texts[0];

    List<EntityBase> lMsg2ShadowTexts= new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_TEXT_MSG_2_SHADOW, ref lMsg2ShadowTexts);
    iRealmText_Msg_2_Shadow = (EntityTextItem)lMsg2ShadowTexts[0];

    // Get references to the realm name decorative items
    iRealmNames.Clear();
    for (int i = 0; i < 4; ++i)
    {
	    // Get a reference to the realm name quad
	    List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_REALMS_NAMES_BASE + i, ref tempEntity);
	    EntityScreenQuad lName = (EntityScreenQuad)tempEntity[0];

	    // Add it to the list
        iRealmNames.Add(lName);
    }   

    // Set locked text off for any unlocked realms
    for (int i = 0; i < 3; ++i)
    {
        List<EntityBase> tempEntity = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(33437 + i, ref tempEntity);
        
        if (MasterGameController.CurrentGamerData.levelsToUnlockRealm(i + 1) == 0)
        {
            tempEntity[0].Base_Data.Visible = false;
        }
        else
        {
            tempEntity[0].Base_Data.Visible = true;
        }
    }

    // Realm name ticker
    iRealmNameTicker = new GameplayMessageTicker();
}

// Initialise references, create gampead mesh
private void initialiseLevelMenuObjects(int aRealmIdx)
{
    // Get a handle to the levels button outline
    List<EntityBase> lOutlines = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELS_BUTTON_OUTLINE, ref lOutlines);
    iLevelsButtonOutline = (EntityScreenQuad)lOutlines[0];

    // Get a handle the level name text
    List<EntityBase> lLevelNames = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELS_LEVELNAME, ref lLevelNames);
    iLevelName = (EntityTextItem)lLevelNames[0];

    List<EntityBase> lLevelNameShadows = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELS_LEVELNAME_SHADOW, ref lLevelNameShadows);
    iLevelNameShadow = (EntityTextItem)lLevelNameShadows[0];

    // Get a handle the locked off text
    List<EntityBase> lLockedTexts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELS_LOCKED, ref lLockedTexts);
    iLockedText = (EntityTextItem)lLockedTexts[0];

    List<EntityBase> lLockedShadowTexts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELS_LOCKED_SHADOW, ref lLockedShadowTexts);
    iLockedTextShadow = (EntityTextItem)lLockedShadowTexts[0];

	// Fill lists of level buttons
    iLevelButtons.Clear();
    for (int i = 0; i < 8; ++i)
    {
	    // Get a reference to the level button entity
	    List<EntityBase> lButtons = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELS_BUTTON_BASE + i, ref lButtons);
	    lButtons[0].EventReportTarget = this;
	    EntityPushButton lButton = (EntityPushButton)lButtons[0];

        // Add to lsit
        iLevelButtons.Add(lButton);
	    
        // Get a reference to the associated levels locked entity
        EntityScreenQuad lButtonLocked = null;
        List<EntityBase> lLocks = new List<EntityBase>();
        Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_LEVELS_LOCKS_BASE + i, ref lLocks);
        // A level slot without a lock graphic is allowed, so lButtonLocked may stay null.
        if (lLocks.Count > 0) { lButtonLocked = (EntityScreenQuad)lLocks[0]; }

        // Set button's texture if this level has been unlocked
        
        if(i < MasterGameController.CurrentGamerData.RealmLevelsUnlocked[aRealmIdx])
        {
			string textureFilepath = "Textures/LevelShots/" + ((aRealmIdx * 8) + i + 1).ToString("000");
			lButton.Data.NormalTexture = textureFilepath;
			lButton.Data.HoverTexture = textureFilepath;
			lButton.Data.PressedTexture = textureFilepath;
            lButton.Data.State = EntityPushButton.PushButtonState.Hover;
	        
	        // Turn off the levelslock metal girder art
            if (lButtonLocked != null) { lButtonLocked.Base_Data.Visible = false; }
        }
        else
        {
            if (lButtonLocked != null) { lButtonLocked.Base_Data.Visible = true; }
        }
    }

    // Create gamepad menu
    Globals.CurrentPushButtonMesh = new PushButtonMesh();

    // Create a pushbutton mesh node from each level button
    List<PushButtonMesh.Node> lLevelNodes = new List<PushButtonMesh.Node>();
    for (int i = 0; i < 8; ++i)
    {
        lLevelNodes.Add(new PushButtonMesh.Node(iLevelButtons[i]));
    }

    // Wire up the nodes manually in the correct order using magic numbers
    Globals.CurrentPushButtonMesh.CurrentNode = lLevelNodes[0];
    lLevelNodes[0].Neighbour_Right = lLevelNodes[1];
    lLevelNodes[0].Neighbour_Left = lLevelNodes[3];
    lLevelNodes[0].Neighbour_Above = lLevelNodes[4];
    lLevelNodes[0].Neighbour_Below = lLevelNodes[4];
    lLevelNodes[1].Neighbour_Right = lLevelNodes[2];
    lLevelNodes[1].Neighbour_Left = lLevelNodes[0];
    lLevelNodes[1].Neighbour_Above = lLevelNodes[5];
    lLevelNodes[1].Neighbour_Below = lLevelNodes[5];
    lLevelNodes[2].Neighbour_Right = lLevelNodes[3];
    lLevelNodes[2].Neighbour_Left = lLevelNodes[1];
    lLevelNodes[2].Neighbour_Above = lLevelNodes[6];
    lLevelNodes[2].Neighbour_Below = lLevelNodes[6];
    lLevelNodes[3].Neighbour_Right = lLevelNodes[0];
    lLevelNodes[3].Neighbour_Left = lLevelNodes[2];
    lLevelNodes[3].Neighbour_Above = lLevelNodes[7];
    lLevelNodes[3].Neighbour_Below = lLevelNodes[7];
    lLevelNodes[4].Neighbour_Right = lLevelNodes[5];
    lLevelNodes[4].Neighbour_Left = lLevelNodes[7];
    lLevelNodes[4].Neighbour_Above = lLevelNodes[0];
    lLevelNodes[4].Neighbour_Below = lLevelNodes[0];
    lLevelNodes[5].Neighbour_Right = lLevelNodes[6];
    lLevelNodes[5].Neighbour_Left = lLevelNodes[4];
    lLevelNodes[5].Neighbour_Above = lLevelNodes[1];
    lLevelNodes[5].Neighbour_Below = lLevelNodes[1];
    lLevelNodes[6].Neighbour_Right = lLevelNodes[7];
    lLevelNodes[6].Neighbour_Left = lLevelNodes[5];
    lLevelNodes[6].Neighbour_Above = lLevelNodes[2];
    lLevelNodes[6].Neighbour_Below = lLevelNodes[2];
    lLevelNodes[7].Neighbour_Right = lLevelNodes[4];
    lLevelNodes[7].Neighbour_Left = lLevelNodes[6];
    lLevelNodes[7].Neighbour_Above = lLevelNodes[3];
    lLevelNodes[7].Neighbour_Below = lLevelNodes[3];
}

// Initialise references, create gampead mesh
private void initialiseAdventureMenuObjects()
{
	// Create gamepad menu
	Globals.CurrentPushButtonMesh = new PushButtonMesh();

    // Greetings text
    List<EntityBase> lGreetingsTexts = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_ADVENTURE_GREETINGS, ref lGreetingsTexts);
	iGreetingsText = (EntityTextItem)lGreetingsTexts[0];
    string signedInGamerTag = CoreController.getSignedInGamerTag();
    iGreetingsText.Data.Text = "Greetings " + signedInGamerTag + ".";

	// Find the input button object
    List<EntityBase> lInputButtons= new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_ADVENTURE_INPUT_BUTTON, ref lInputButtons);
	iAdventureInputButton = (EntityPushButton)lInputButtons[0];
	iAdventureInputButton.EventReportTarget = this;

	// Create a pushbutton mesh node from it
	PushButtonMesh.Node lMeshNode = new PushButtonMesh.Node(iAdventureInputButton);
	
	// Add to the pushbutton mesh
	Globals.CurrentPushButtonMesh.CurrentNode = lMeshNode;
}

// Initialise references, create gampead mesh
private void initialiseAdvertMenuObjects()
{
	// Create gamepad menu
    Globals.CurrentPushButtonMesh = new PushButtonMesh();

    // Find the advert model transform
    List<EntityBase> entities = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_ADVERT_MENU_MODEL, ref entities);
    iAdvertModelTransform = (Entity3DTransform)entities[0];

    // Get a reference to message text items
    List<EntityBase> lMessageShadows = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_ADVERT_MENU_MESSAGE_SHADOW, ref lMessageShadows);
    iAdvertMessageShadow = (EntityTextItem)lMessageShadows[0];

    List<EntityBase> lMessages = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_ADVERT_MENU_MESSAGE, ref lMessages);
    iAdvertMessage = (EntityTextItem)lMessages[0];

	// Find the input button object
    List<EntityBase> lInputButtons= new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_ADVERT_MENU_INPUT_BUTTON, ref lInputButtons);
	iAdvertInputButton = (EntityPushButton)lInputButtons[0];
	iAdvertInputButton.EventReportTarget = this;

	// Create a pushbutton mesh node from it
	PushButtonMesh.Node lMeshNode = new PushButtonMesh.Node(iAdvertInputButton);
	
	// Add to the pushbutton mesh
	Globals.CurrentPushButtonMesh.CurrentNode = lMeshNode;
}

// Initialise references, create gampead mesh
private void initialiseCreditsMenuObjects()
{
	// Create gamepad menu
    Globals.CurrentPushButtonMesh = new PushButtonMesh();

	// Find the input button object
    List<EntityBase> lInputButtons = new List<EntityBase>();
    Globals.CurrentSceneGraph.findDescendantsByUserTag(USERTAG_CREDITS_MENU_INPUT_BUTTON, ref lInputButtons);
	EntityPushButton lInputButton = (EntityPushButton)lInputButtons[0];
	lInputButton.EventReportTarget = this;

	// Create a pushbutton mesh node from it
	PushButtonMesh.Node lMeshNode = new PushButtonMesh.Node(lInputButton);
	
	// Add to the pushbutton mesh
	Globals.CurrentPushButtonMesh.CurrentNode = lMeshNode;
}


/////////////////////////////
//
// Event/button press reporting callback
//
/////////////////////////////

public override void reportEvent(EntityBase aEntity, EventBase aEvent)
{
	//
	// Main menu reporting
	//

	// Adventure button
	if(aEntity.Base_Data.UserTag == USERTAG_MAIN_MENU_ADVENTURE && aEvent.Type == EventBase.EventType.ClickEvent)
	{
		closeMainMenu();
		doAdventureMenu();
		// Each handler returns at once because the close and open calls can trigger callbacks that
		// re-enter reportEvent, and nothing below should run on an event that has already been
		// handled.
		return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
	}	

	// Quick play button
	if(aEntity.Base_Data.UserTag == USERTAG_MAIN_MENU_QUICK_PLAY && aEvent.Type == EventBase.EventType.ClickEvent)
	{
		closeMainMenu();
		doRealmMenu();
		return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
	}	

	// Credits button
	if(aEntity.Base_Data.UserTag == USERTAG_MAIN_MENU_CREDITS && aEvent.Type == EventBase.EventType.ClickEvent)
	{
		closeMainMenu();
		doCreditsMenu();
		return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
	}

    // Unlock full version button
    if (aEntity.Base_Data.UserTag == USERTAG_UNLOCK_FULL_VERSION && aEvent.Type == EventBase.EventType.ClickEvent)
    {
        closeMainMenu();
        doAdvertMenu();
        return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
    }

	// Quit button
	if(aEntity.Base_Data.UserTag == USERTAG_MAIN_MENU_QUIT && aEvent.Type == EventBase.EventType.ClickEvent)
	{
		closeMainMenu();
		doQuitGame();
		return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
	}


	//
	// Realm menu reporting
	//

	// Realm navigation
	if(aEntity.Base_Data.UserTag >= USERTAG_REALMS_MENU_REALM_1 && aEntity.Base_Data.UserTag <= USERTAG_REALMS_MENU_REALM_4)
	{
        if (aEvent.Type == EventBase.EventType.MouseHoverBeginEvent)
		{
			selectRealm(aEntity.Base_Data.UserTag - USERTAG_REALMS_MENU_REALM_1);
		}
        else if (aEvent.Type == EventBase.EventType.ClickEvent)
		{
            // The press acts on iSelectedRealmIdx, the realm last hovered, not on the button's own
            // tag. Presses on a locked realm are ignored.
            if (MasterGameController.CurrentGamerData.levelsToUnlockRealm(iSelectedRealmIdx) == 0)
            {
			    closeRealmMenu();
			    doLevelMenu(iSelectedRealmIdx);
			    return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
            }
		}	
		else if(aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
		{
			closeRealmMenu();
			doMainMenu();
			return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
		}
	}
	
    
	//
	// Level menu reporting
	//

	// Level navigation
	if(aEntity.Base_Data.UserTag >= USERTAG_LEVELS_BUTTON_BASE && aEntity.Base_Data.UserTag < (USERTAG_LEVELS_BUTTON_BASE + 10))
	{
		// Highlight the gameboard in the map if the cursor has moved over it
        if (aEvent.Type == EventBase.EventType.MouseHoverBeginEvent)
		{
			selectLevel(aEntity.Base_Data.UserTag - USERTAG_LEVELS_BUTTON_BASE);
		}
		// Start gameplay if the gameboard has been clicked on
        else if (aEvent.Type == EventBase.EventType.ClickEvent)
		{
			if(iSelectedLevelIdx < MasterGameController.CurrentGamerData.RealmLevelsUnlocked[iSelectedRealmIdx])
			{
				closeLevelMenu();
				MasterGameController.QuickPlayMode = true;
				// The gameboard index is global and 1-based. For example, realm 2 level 3 gives
				// 2*8 + 3 + 1 = 20.
				doStartGameplay((iSelectedRealmIdx * 8) + iSelectedLevelIdx + 1);
				return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
			}
		}
		else if(aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
		{
			closeLevelMenu();
			doRealmMenu();
			return; // LATER ON THE REPORT EVENT MIGHT BE CALLED BY THE CALLBACK INVOKED BY THE CODE ABOVE... WHICH WILL MEAN THIS STACK IS UNWOUND AND PAST THIS RETURN!
		}
	}
	

	//
	// Adventure menu reporting
	//

	// Input, go back buttons
	if(aEntity.Base_Data.UserTag == USERTAG_ADVENTURE_INPUT_BUTTON)
	{
		if(aEvent.Type == EventBase.EventType.ClickEvent)
		{
			closeAdventureMenu();
			startNextAdventureLevel();
		}
		else if(aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
		{
			closeAdventureMenu();
			doMainMenu();
		}
	}

	// Input, go back buttons
	if(aEntity.Base_Data.UserTag == USERTAG_ADVERT_MENU_INPUT_BUTTON)
	{
		if(aEvent.Type == EventBase.EventType.ClickEvent)
		{
            try
            {
                Guide.ShowMarketplace(CoreController.CurrentPlayerIndex);
            }
            catch (GamerPrivilegeException)
            {
                // If showing the marketplace throws GamerPrivilegeException, the sign-in guide is
                // shown instead.
                Guide.ShowSignIn(1, true);
            }
		}
		else if(aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
		{
            // The advert's queued timer events are cleared here before closing, so a pending spin
            // or stop event cannot fire against deleted entities.
            clearAdvertEventManager();
            doCloseAdvertMenu();
		}
	}


    // Credits menu
    if (aEntity.Base_Data.UserTag == USERTAG_CREDITS_MENU_INPUT_BUTTON && aEvent.Type == EventBase.EventType.RButtonReleasedEvent)
    {
        closeCreditsMenu();
        doMainMenu();
    }

}

/// <summary>
/// When the advert was shown before quitting, closing it only quits. Otherwise, when it was shown
/// on entering the game and quick play mode is off, closing the advert goes straight into the
/// next adventure level, and in any other case it returns to the main menu.
/// </summary>
private void doCloseAdvertMenu()
{
    closeAdvertMenu();

    // By the time this runs, closeAdvertMenu has already quit the game if iQuittingGame was set,
    // so nothing more is done then; otherwise this only decides where to go when the player stays.
    if (iQuittingGame) { return; }
    if (iShowAdvert && !MasterGameController.QuickPlayMode)
    {
         startNextAdventureLevel();
    }
    else
    {
        // Returning to the main menu reloads its objects, and the intro is skipped if it has
        // already played.
        doMainMenu();
    }
}

public override bool isEventQueuePaused()
{
	return false;
}

}
}
