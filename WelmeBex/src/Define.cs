using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex {
    /// <summary>
    /// Shared colour hex strings, image alphas, font name and sizes, and battery thresholds.
    /// </summary>
    public class Define {
        /// <summary>
        /// 스크롤바 배경색상
        /// </summary>
        public const string SCROLL_BAR_BACKGROUND = "#064380";
        /// <summary>
        /// 스크롤바 아이템 색상
        /// </summary>
        public const string SCROLL_BAR_ITEM_COLOR = "#ffffff";
        /// <summary>
        /// 버튼 배경색상
        /// </summary>
        public const string BUTTON_BACKGROUND_COLOR = "#03AAD6";
        /// <summary>
        /// 버튼 글자색상
        /// </summary>
        public const string BUTTON_TEXT_COLOR = "#FFFFFF";

        /// <summary>
        /// 스크롤바 선택된 아이템의 이미지투명도(선택)
        /// </summary>
        public const float SCROLL_BAR_ITEM_SELECTED_ALPHA = 1f;
        /// <summary>
        /// 스크롤바 선택안된 아이템의 이미지투명도(선택안됨)
        /// </summary>
        public const float SCROLL_BAR_ITEM_UNSELECTED_ALPHA = 0.5f;

        /// <summary>
        /// White #FFFFFF
        /// </summary>
        public const string WHITE = "#FFFFFF";
        /// <summary>
        /// Symbol #AAAAAA
        /// </summary>
        public const string SYMBOL_COLOR = "#AAAAAA";
        /// <summary>
        /// Main #064380
        /// </summary>
        public const string MAIN_COLOR = "#064380";
        /// <summary>
        /// Secondary #03AAD6
        /// </summary>
        public const string SECONDARY_COLOR = "#03AAD6";
        /// <summary>
        /// Line #E2E2E2
        /// </summary>
        public const string LINE_COLOR = "#E2E2E2";
        /// <summary>
        /// Full(State-Safe) #2ECC71
        /// </summary>
        public const string FULL_STATE_COLOR = "#2ECC71";
        /// <summary>
        /// Full(Danger) #FF0000
        /// </summary>
        public const string FULL_DANGER_COLOR = "#FF0000";
        /// <summary>
        /// Notice #F5A623
        /// </summary>
        public const string NOTICE_COLOR = "#F5A623";
        /// <summary>
        /// Disable Content #D6D6D6
        /// </summary>
        public const string DISABLE_CONTENT_COLOR = "#D6D6D6";
        /// <summary>
        /// Background Color #F2F2F2
        /// </summary>
        public const string BACKGROUND_COLOR = "#F2F2F2";
        /// <summary>
        /// Second Content #888888
        /// </summary>
        public const string SECONDARY_CONTENT_COLOR = "#888888";
        /// <summary>
        /// Primary Content #444444
        /// </summary>
        public const string PRIMARY_CONTENT_COLOR = "#444444";
        /// <summary>
        /// Stop Color #E25740
        /// </summary>
        public const string STOP_COLOR = "#E25740";
        /// <summary>
        /// black Color #000000
        /// </summary>
        public const string BLACK = "#000000";
        /// <summary>
        /// line  #ffffff
        /// </summary>
        public const string CT_LINE_COLOR = "#ffffff";
        /// <summary>
        /// line Light #f4f4f4
        /// </summary>
        public const string CT_LINE_DIVIDE_COLOR = "#f4f4f4";
        /// <summary>
        /// 라벨 색상 #acacac
        /// </summary>
        public const string CT_TEXT_LABEL_COLOR = "#acacac";

        /// <summary>
        /// Title background of a log view.
        /// </summary>
        public const string CT_LOG_BG_TITLE = "#efefef";

        /// <summary>
        /// Title background of a list.
        /// </summary>
        public const string CT_LIST_BG_TITLE = "#D9E3EC";

        /// <summary>
        /// Value background of a list.
        /// </summary>
        public const string CT_LIST_BG_VALUE = "#F3F3F3";

        /// <summary>
        /// Alternate value background of a list.
        /// </summary>
        public const string CT_LIST_BG_VALUE_HEIGHT = "#FAEFE7";

        /// <summary>
        /// Menu button background, enabled state.
        /// </summary>
        public const string CT_BG_BTN_MENU = "#00AAD3";

        /// <summary>
        /// Menu button background, disabled state; the same grey family as DISABLE_CONTENT_COLOR.
        /// </summary>
        public const string CT_BG_BTN_MENU_DISABLE = "#D0D0D0";

        /// <summary>
        /// font
        /// </summary>
        public const string FONT_NAME = "Roboto";

        /// <summary>
        /// 화면 타이틀 폰트 사이즈
        /// </summary>
        public const float BASE_SCREEN_HEADING_1_FONT_SIZE = 18;

        /// <summary>
        /// Heading 1 폰트 사이즈
        /// </summary>
        public const float HEADING_1_FONT_SIZE = 15;

        /// <summary>
        /// Heading 2 폰트 사이즈
        /// </summary>
        public const float HEADING_2_FONT_SIZE = 14;

        /// <summary>
        /// Heading 3 폰트 사이즈
        /// </summary>
        public const float HEADING_3_FONT_SIZE = 12;
        /// <summary>
        /// Heading 4 폰트 사이즈
        /// </summary>
        public const float HEADING_4_FONT_SIZE = 13;
        /// <summary>
        /// 일반온도값 폰트 사이즈
        /// </summary>
        public const float CT_VALUE_FONT_SIZE = 20;

        /// <summary>
        /// 일반정보 라벨 폰트 사이즈
        /// </summary>
        public const float CT_LABEL_FONT_SIZE = 10;

        /// <summary>
        /// 배터리 정상 상태 백분율
        /// </summary>
        public const int BATTERY_LEVEL_VALUE = 25;

        /// <summary>
        /// 센서 배터리 껏을때  
        /// </summary>
        public const int MIN_BATTTERY_VALUE = 0;
    }
}
