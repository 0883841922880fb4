using Cyvarix.Crafting.Views.Modals;

namespace Cyvarix.Crafting.Views.Modals;

/// <summary>
/// Frame 기반 대화상자의 크기를 페이지 크기에 맞게 조정하는 클래스
/// </summary>
internal class FrameBasedDialogSizer
{
#region 내부 이밴트 핸들러

    /// <summary>
    /// 페이지가 나올 때까지 뷰의 부모를 재귀적으로 탐색
    /// </summary>
    private static Page FindPage(Element element)
    {
        // Stops at the first ancestor that is a Page, or at the root, where Parent is null and the
        // method returns null. A frame not yet attached to a page tree therefore yields null, and
        // callers skip resizing.
        if ((element.Parent is Page) || (element.Parent == null))
        {
            // When the loop ends at the root, Parent is null and the cast returns null rather than
            // throwing.
            return element.Parent as Page;
        }
        // Recursion depth equals the number of ancestors between the frame and its page.
        return FindPage(element.Parent);
    }

    /// <summary>
    /// 크기가 변경될 때 실행되는 메서드
    /// </summary>
    internal void OnSizeChangedHeight(View frame, double maxFrameHeight = 691)
    {
        // 페이지를 찾기 위한 FindPage 메서드 호출
        Page page = FindPage(frame);

        // 페이지가 null이 아닌 경우
        if (page != null)
        {
            // 최소 높이 60으로 설정
            int minHeight = 60;

            // 프레임의 상단 여백과 최소 높이 중 더 큰 값으로 설정
            double topMargin = Math.Max(frame.Margin.Top, minHeight);

            // 프레임의 하단 여백과 최소 높이 중 더 큰 값으로 설정
            double bottomMargin = Math.Max(frame.Margin.Bottom, minHeight);

            // 페이지 높이에서 상단 및 하단 여백을 뺀 값으로 프레임 높이 설정
            double frameHeight = page.Height - topMargin - bottomMargin;

            // 프레임 높이가 최대 높이를 초과하는 경우
            if (frameHeight > maxFrameHeight)
            {
                // 요청 높이를 최대 높이로 설정
                frame.HeightRequest = maxFrameHeight;
            }
            else
            {
                // 요청 높이를 계산된 프레임 높이로 설정
                frame.HeightRequest = frameHeight;
            }
        }
    }

    /// <summary>
    /// 너비 변경시 실행
    /// </summary>
    internal void OnSizeChangedWidth(View frame, double maxFrameWidth)
    {
        // 페이지를 찾기 위한 FindPage 메서드 호출
        Page page = FindPage(frame);

        // 페이지가 null이 아닌 경우
        if (page != null)
        {
            // 최소 너비 60으로 설정
            int minWidth = 60;

            // 프레임의 상단 여백과 최소 너비 중 더 큰 값으로 설정
            double topMargin = Math.Max(frame.Margin.Top, minWidth);

            // 프레임의 하단 여백과 최소 너비 중 더 큰 값으로 설정
            double bottomMargin = Math.Max(frame.Margin.Bottom, minWidth);

            // 페이지 너비에서 상단 및 하단 여백을 뺀 값과 최대 너비를 비교하여 최소값으로 너비를 설정
            double frameWidth = Math.Min(page.Width - topMargin - bottomMargin, maxFrameWidth);

            // 현재 프레임의 너비와 설정된 너비가 다른 경우
            if (frame.Width != frameWidth)
            {
                // 요청 너비를 설정된 너비로 변경
                frame.WidthRequest = frameWidth;
            }
        }
    }

#endregion
}
