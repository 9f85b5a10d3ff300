/*
 * Provides a modal wait window that menus reuse to show an animated title, a message, an optional
 * button and an optional text input. Subclasses or outside code fill the Wait_* properties and may
 * hook the start, update, GUI and back events. The base Start and Update must be called, because
 * Update computes the window rectangle and the dot animation that OnGUI and Do then draw. Clicking
 * a shown button runs its action and then hides the button and input again.
 */
namespace Menu
{
    using BLL;
    using System;
    using Skywave.Threading.Tasks;
    using Skywave.Net;

    using Unity = UnityEngine;
    using Shared;

    public class Menu_Wait : BLL.MenuDescriptor
    {
        /// <summary>
        /// in this constructor, the Wait_Button & Wait_input are made invisible & wait_visible is set to TRUE
        /// </summary>
        public Menu_Wait()
        {
            // A new wait window is visible with only its title and description. The button and
            // input stay hidden until a caller turns them on.
            this.Wait_Visible = true;
            this.Wait_Button_Visible = false;
            this.Wait_Input_Visible = false;
            this.Wait_Window_Title = LanguageManager.Get_String(BLL.Language_Strings.Load_Window_Title);
        }

        /// <summary>
        /// Each event is raised only when it has subscribers: back from Back_Action, start from
        /// Start, update from Update and GUI from OnGUI.
        /// </summary>
        public event EventHandler Wait_Back_Action;
        public event EventHandler Wait_Action_Start;
        public event EventHandler Wait_Action_Update;
        public event EventHandler Wait_Action_GUI;

        public string Wait_Window_Title { get; set; }

        /// <summary>
        /// is used for detecting if the wait_window is visible or not
        /// </summary>
        public bool Wait_Visible { get; set; }
        
        /// <summary>
        /// This is wait for displaying titles
        /// </summary>

        public string Wait_Title { get; set; }

        /// <summary>
        /// the description shown in the wait window
        /// </summary>
        public string Wait_Description { get; set; }

        /// <summary>
        /// if wait input is visible or not
        /// </summary>
        public bool Wait_Input_Visible { get; set; }
        /// <summary>
        /// if wait button is visible or not
        /// </summary>
        public bool Wait_Button_Visible { get; set; }

        /// <summary>
        /// text of the wait button
        /// </summary>
        public string Wait_Button_Text { get; set; }

        /// <summary>
        /// text of the input button
        /// </summary>
        public string Wait_InputButton_Text { get; set; }

        /// <summary>
        /// the action run when the wait button is clicked
        /// </summary>
        public System.Action Wait_Button_Action { get; set; }


        /// <summary>
        /// extra drawing run inside the wait window
        /// </summary>
        public System.Action Wait_Windows_Do { get; set; }

        /// <summary>
        /// The backing field is written directly by the text area in Do, so the property returns
        /// what the user has typed so far.
        /// </summary>
        private string _Wait_Input_Result = string.Empty;
        public string Wait_Input_Result
        {
            get
            {
                return this._Wait_Input_Result;
            }
            set
            {
                this._Wait_Input_Result = value;
            }
        }
        public System.Action Wait_Input_Action { get; set; }

        public override void Start()
        {
            if (Wait_Action_Start != null)
            {
                Wait_Action_Start(this, EventArgs.Empty);
            }

            // Copies the title so the dot animation in Update starts from the plain title.
            title_copy = Wait_Title;
        }


        public override void Update()
        {
            if (Wait_Action_Update != null)
            {
                Wait_Action_Update(this, EventArgs.Empty);
            }

            // Example: on a 1920x1080 screen the window is 1536 by 864 at (192, 108), leaving a
            // 10% margin on each side. Do lays out its contents against these sizes.
            window_width = (int)(Unity.Screen.width * 0.8);
            window_height = (int)(Unity.Screen.height * 0.8);
            windowRect = new Unity.Rect(
                Unity.Screen.width * 0.1f,
                Unity.Screen.height * 0.1f,
                window_width,
                window_height);

            if (!string.IsNullOrEmpty(Wait_Title))
            {

                // Every 0.3 s the title gains a dot, cycling through Title, Title., Title.. and
                // Title... and back. If Wait_Title changes, the else branch restarts from the new
                // title.
                if (Unity.Time.time > _repeate_time + 0.3f)
                {
                    if (title_copy == Wait_Title)
                    {
                        title_copy += ".";
                    }
                    else if (title_copy == Wait_Title + ".")
                    {
                        title_copy += ".";
                    }
                    else if (title_copy == Wait_Title + "..")
                    {
                        title_copy += ".";
                    }
                    else
                    {
                        title_copy = Wait_Title;
                    }
                    _repeate_time = Unity.Time.time;
                }

            }
            else
            {
                // An empty title shows no title text and stops the animation.
                title_copy = string.Empty;
            }


        }


        /// <summary>
        /// Built from GUI.color at the moment the object is created, with alpha 0.8. OnGUI applies
        /// it as the background colour.
        /// </summary>
        private Unity.Color _less_alpha = new Unity.Color(Unity.GUI.color.r, Unity.GUI.color.g, Unity.GUI.color.b, 0.8f);


        private string title_copy;
        private float _repeate_time;
        public override void OnGUI()
        {

            // A hidden window draws nothing and does not raise Wait_Action_GUI.
            if (!Wait_Visible)
            {
                return;
            }

            if (Wait_Action_GUI != null)
            {
                Wait_Action_GUI(this, EventArgs.Empty);
            }

            Unity.GUISkin loadingSkin = Main.Instance.Skin_Loading;


            Unity.GUI.backgroundColor = _less_alpha;
            // The window font size comes from the language's size for 45, scaled by the smaller
            // screen-scale axis and rounded up.
            loadingSkin.window.fontSize = Unity.Mathf.CeilToInt(BLL.LanguageManager.Get_FontSize(45) * Unity.Mathf.Min(Constants.Scale.x, Constants.Scale.y));

            Unity.GUI.Window(0, windowRect, this.Do, Wait_Window_Title, loadingSkin.window);
        }

        /// <summary>
        /// Raises Wait_Back_Action. With no subscribers, the back button does nothing here.
        /// </summary>
        public override void Back_Action()
        {
            if (Wait_Back_Action != null)
            {
                Wait_Back_Action(this, EventArgs.Empty);
            }
        }

        private float dots_time_next = 0;
        private string dots = string.Empty;
        private int window_width;
        private int window_height;
        private Unity.Rect windowRect;
        /// <summary>
        /// Draws in window coordinates: the title band sits at 10–20% of the height, the
        /// description at 20–80%, and the button and input along the bottom fifth.
        /// </summary>
        private void Do(int id)
        {

            Unity.GUISkin loadingSkin = Main.Instance.Skin_Loading;
            loadingSkin.box.fontSize = Unity.Mathf.CeilToInt(BLL.LanguageManager.Get_FontSize(30) * Unity.Mathf.Min(Constants.Scale.x, Constants.Scale.y));
            loadingSkin.button.fontSize = (Unity.Mathf.FloorToInt(50 * Unity.Mathf.Min(Constants.Scale.x, Constants.Scale.y)));
            loadingSkin.textArea.fontSize = (Unity.Mathf.FloorToInt(50 * Unity.Mathf.Min(Constants.Scale.x, Constants.Scale.y)));

            // title of the login window
            Unity.GUI.Box(
                new Unity.Rect(
                    0,
                    window_height * 0.1f,
                    window_width,
                    window_height * 0.1f),
                    title_copy,
                    loadingSkin.box);

            Unity.GUI.Box(
                new Unity.Rect(
                    0,
                    window_height * 0.2f,
                    window_width,
                    window_height * 0.6f),
                    Wait_Description == null ? string.Empty : Wait_Description,
                    loadingSkin.box);

            // The && keeps a hidden button from being drawn at all. The button and input are
            // hidden after the action runs, so an action that shows the button again is overridden
            // on this click.
            if (Wait_Button_Visible && Unity.GUI.Button(
                new Unity.Rect(
                    (window_width / 10),
                    window_height * 0.8f,
                    (window_width / 5),
                    (window_height / 5)),
                    Wait_Button_Text,
                    loadingSkin.button))
            {
                if (Wait_Button_Action != null)
                {
                    Wait_Button_Action();
                }
                this.Wait_Input_Visible = false;
                this.Wait_Button_Visible = false;
            }

            if (Wait_Input_Visible)
            {
                // TextArea returns the edited text each frame, so the result is stored back to
                // keep the typing between frames.
                this._Wait_Input_Result = Unity.GUI.TextArea(
                    new Unity.Rect(
                        window_width * 0.7f,
                        window_height * 0.85f,
                        (window_width / 4),
                        window_height * 0.07f),
                         _Wait_Input_Result,
                         loadingSkin.textArea);

                if (Unity.GUI.Button(
                    new Unity.Rect(
                    (window_width / 2),
                    window_height * 0.8f,
                    (window_width / 5),
                    (window_height / 5)),
                    Wait_InputButton_Text,
                    loadingSkin.button))
                {
                    // Runs the input action, then hides both the input and the button, the same as
                    // a click on the main button.
                    Wait_Input_Action();
                    this.Wait_Input_Visible = false;
                    this.Wait_Button_Visible = false;
                }
            }

            // The extra drawing runs last, after the built-in boxes and controls.
            if (Wait_Windows_Do != null)
            {
                Wait_Windows_Do();
            }

        }
    }
}
