/*
 * Converts playback rule strings for devices, computes page and program playback lengths in
 * milliseconds from widget data, and migrates legacy data. A page's length is the largest of its
 * entries, where a top-level widget counts its own duration and a widget container counts the sum
 * of its widgets. GetTotalDurationByPlayListData sums the pages: duration-rule pages use their
 * stored Duration, and the others use the cached CalculatedDuration times RepeatCount or fall back
 * to GetTotalDurationBySceneItem. The two Recalculate methods share CalculatePageDurationCore;
 * only the override variant writes Duration. Computing durations can itself rewrite widget
 * Duration and RepeatCount, folding repeat counts into durations as the migration methods do.
 */
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brireria.Core.Program
{
    /// <summary>
    /// Holds no state of its own; several methods write back into the SceneData and WidgetData
    /// objects they are given, so callers must expect them to change.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 判断播出规则是否为时长规则
        /// 提取公共方法，处理null/空字符串/大小写问题
        /// </summary>
        /// <param name="rules">播出规则字符串</param>
        /// <returns>true=时长规则(DURATION)，false=次数规则</returns>
        public static bool IsDurationRule(string rules)
        {
            // Null or blank input counts as not a duration rule, while IsTimesRule treats the same
            // input as a times rule, so a page with no rule falls on the times side.
            if (string.IsNullOrWhiteSpace(rules))
                return false;

            // Upper-casing makes the match case-insensitive, so "duration" returns true.
            // Surrounding spaces are not trimmed, so " DURATION" returns false.
            return rules.ToUpper() == "DURATION";
        }

        /// <summary>
        /// 判断播出规则是否为次数规则
        /// 提取公共方法，处理null/空字符串/大小写问题
        /// </summary>
        /// <param name="rules">播出规则字符串</param>
        /// <returns>true=次数规则(TIMES或TIMES_COMPLETE)，false=时长规则</returns>
        public static bool IsTimesRule(string rules)
        {
            if (string.IsNullOrWhiteSpace(rules))
                return true; // 空值默认为次数规则（兼容旧数据）

            // Upper-casing lets "times_complete" match. An untrimmed or unknown value such as
            // "FOO" returns false here and also false from IsDurationRule, so neither rule claims
            // it.
            var normalizedRules = rules.ToUpper();
            return normalizedRules == "TIMES" || normalizedRules == "TIMES_COMPLETE";
        }

        /// <summary>
        /// 根据设备类型转换播出规则
        /// 统一规则转换策略：
        /// - 时长规则（DURATION）：无论设备类型，保持原样
        /// - 次数规则（TIMES/TIMES_COMPLETE）：
        ///   - 次数优先设备：保持次数规则（TIMES 或 TIMES_COMPLETE）
        ///   - 次数请求设备：强制转换为次数规则（TIMES）
        /// </summary>
        /// <param name="currentRule">当前播出规则（可为null或空）</param>
        /// <param name="isSupportPageDuration">设备是否支持次数优先（时长请求）</param>
        /// <returns>转换后的播出规则</returns>
        public static string ConvertRuleForDevice(string currentRule, bool isSupportPageDuration)
        {
            // 如果规则为空，默认为次数规则（兼容旧数据）
            if (string.IsNullOrWhiteSpace(currentRule))
                return "TIMES";

            // Any value that is neither a duration nor a times rule after upper-casing reaches the
            // final return and comes back as "TIMES".
            var normalizedRule = currentRule.ToUpper();

            // 时长规则：无论设备类型，保持原样（时长优先）
            if (normalizedRule == "DURATION")
            {
                // Returns the upper-case form, so an input of "duration" is handed back as
                // "DURATION".
                return "DURATION";
            }

            // 次数规则（TIMES 或 TIMES_COMPLETE）：根据设备类型转换
            if (normalizedRule == "TIMES" || normalizedRule == "TIMES_COMPLETE")
            {
                // TIMES and TIMES_COMPLETE are treated alike, and only the flag decides the
                // result. For example, ("times", true) gives "TIMES_COMPLETE" and
                // ("TIMES_COMPLETE", false) gives "TIMES".
                if (isSupportPageDuration)
                {
                    // 次数优先设备：保持次数规则
                    return "TIMES_COMPLETE";
                }
                else
                {
                    // 次数请求设备：强制转换为次数规则
                    // 无论原规则是什么（TIMES 或 TIMES_COMPLETE），都转换为 TIMES
                    return "TIMES";
                }
            }

            // 默认：次数规则
            return "TIMES";
        }

        /// <summary>
        /// 计算组件时长（考虑 RepeatCount）
        /// </summary>
        /// <param name="item">页面场景数据</param>
        /// <returns>组件时长列表</returns>
        private static List<long> CollectWidgetDurations(SceneData item)
        {
            // Callers use only Count and Max of this list, so the order of entries does not
            // matter.
            var durations = new List<long>();
            // A null item or page yields an empty list, which callers read as "page has no
            // widgets".
            if (item?.Page == null)
            {
                return durations;
            }

            // 普通组件
            if (item.Page.Widgets != null)
            {
                foreach (var widget in item.Page.Widgets)
                {
                    // A null widget still adds an entry of 0, so a page whose widgets are all null
                    // counts as having widgets, with a maximum of 0.
                    durations.Add(NormalizeWidgetRepeatCountInCalculation(widget));
                }
            }

            // 分页容器
            if (item.Page.WidgetContainers != null)
            {
                foreach (var container in item.Page.WidgetContainers)
                {
                    // A container with null contents adds no entry at all, unlike a null widget.
                    if (container?.Contents?.Widgets != null)
                    {
                        // Example: top-level widgets of 5000 and 8000 plus a container holding
                        // 3000 and 4000 give entries 5000, 8000 and 7000, so the page maximum is
                        // 8000.
                        long totalDuration = 0;
                        foreach (var widget in container.Contents.Widgets)
                        {
                            totalDuration += NormalizeWidgetRepeatCountInCalculation(widget);
                        }
                        durations.Add(totalDuration);
                    }
                }
            }

            return durations;
        }

        /// <summary>
        /// 计算阶段归一化媒体重复次数
        /// 将 RepeatCount 转换为等效的 Duration 倍数，确保后续计算使用归一化后的值
        /// 注：视频媒体按视频完整次数播放，不按 RepeatCount 累加。
        /// </summary>
        /// <param name="widget">组件数据</param>
        /// <returns>归一化后的时长（考虑 RepeatCount）</returns>
        private static long NormalizeWidgetRepeatCountInCalculation(WidgetData widget)
        {
            // A null widget contributes 0 and is not modified.
            if (widget == null)
                return 0;

            // A missing RepeatCount is treated as a single play.
            long repeatCount = widget.RepeatCount ?? 1;
            // Video widgets return their Duration regardless of RepeatCount, and this path leaves
            // their RepeatCount untouched.
            if (widget.Type == MediaTypeEnum.VIDEO.ToString())
            {
                return widget.Duration;
            }

            // Example: Duration 3000 with RepeatCount 4 gives 12000. A RepeatCount of 0 gives 0
            // and leaves the widget unchanged, since only counts above 1 are rewritten.
            long normalizedDuration = widget.Duration * repeatCount;

            // 兼容迁移防护：若计算阶段遇到 RepeatCount > 1，自动归一化为 Duration * RepeatCount，次数重置为 1
            if (repeatCount > 1)
            {
                long originalDuration = widget.Duration;
                widget.Duration = originalDuration * repeatCount;
                widget.RepeatCount = 1;
                NLogHelper.LogWarn($"播放时长：兼容处理 {widget.Name} - 原时长: {originalDuration}ms, 原重复次数: {repeatCount}, 已自动转换：时长 {widget.Duration}ms, 重复次数 1");
                normalizedDuration = widget.Duration;
            }

            return normalizedDuration;
        }

        /// <summary>
        /// 兼容处理：将分页内自定义播放的 RepeatCount 转换为 Duration
        /// 老数据中 RepeatCount 可能 > 1，需要转换为 Duration * RepeatCount，然后 RepeatCount 设为 1
        /// </summary>
        /// <param name="playListData">节目数据</param>
        public static void NormalizeWidgetRepeatCount(PlayListData playListData)
        {
            // A null program or scene list is a no-op.
            if (playListData == null || playListData.SceneItems == null)
                return;

            int normalizedCount = 0;

            // Null scene items are passed over by the null-conditional checks in both the widget
            // branch and the container branch.
            foreach (var sceneItem in playListData.SceneItems)
            {
                // 处理普通组件
                if (sceneItem?.Page?.Widgets != null)
                {
                    foreach (var widget in sceneItem.Page.Widgets)
                    {
                        if (widget == null)
                            continue;

                        // 兼容处理：如果 RepeatCount > 1，转换为 Duration * RepeatCount
                        if (widget.RepeatCount.HasValue && widget.RepeatCount.Value > 1)
                        {
                            // Video keeps its Duration and only loses the count, matching the
                            // calculation path, which never multiplies video by RepeatCount.
                            if (widget.Type == MediaTypeEnum.VIDEO.ToString())
                            {
                                widget.RepeatCount = 1;
                                normalizedCount++;
                                NLogHelper.LogDebug($"兼容处理：视频媒体 {widget.Name} 丢弃历史次数，保持时长 {widget.Duration}ms，次数重置为1");
                                continue;
                            }

                            long originalDuration = widget.Duration;
                            long repeatCount = widget.RepeatCount.Value;

                            // 转换为 Duration * RepeatCount
                            widget.Duration = originalDuration * repeatCount;
                            widget.RepeatCount = 1;
                            normalizedCount++;

                            NLogHelper.LogDebug($"兼容处理：媒体 {widget.Name} 次数转换：时长 {originalDuration}ms × 次数 {repeatCount} = {widget.Duration}ms，次数已设置为1");
                        }
                    }
                }

                // 处理分页容器里的组件
                if (sceneItem?.Page?.WidgetContainers != null)
                {
                    // Widgets inside containers follow the same rules as top-level widgets; only
                    // the log text differs.
                    foreach (var container in sceneItem.Page.WidgetContainers)
                    {
                        if (container?.Contents?.Widgets == null)
                            continue;

                        foreach (var widget in container.Contents.Widgets)
                        {
                            if (widget == null)
                                continue;

                            // 兼容处理：如果 RepeatCount > 1，转换为 Duration * RepeatCount
                            if (widget.RepeatCount.HasValue && widget.RepeatCount.Value > 1)
                            {
                                if (widget.Type == MediaTypeEnum.VIDEO.ToString())
                                {
                                    widget.RepeatCount = 1;
                                    normalizedCount++;
                                    NLogHelper.LogDebug($"兼容处理：容器内视频媒体 {widget.Name} 丢弃历史次数，保持时长 {widget.Duration}ms，次数重置为1");
                                    continue;
                                }

                                long originalDuration = widget.Duration;
                                long repeatCount = widget.RepeatCount.Value;

                                // 转换为 Duration * RepeatCount
                                widget.Duration = originalDuration * repeatCount;
                                widget.RepeatCount = 1;
                                normalizedCount++;

                                NLogHelper.LogDebug($"兼容处理：容器内媒体 {widget.Name}  次数转换：时长 {originalDuration}ms × 次数 {repeatCount} = {widget.Duration}ms，次数已设置为1");
                            }
                        }
                    }
                }
            }

            // The summary is logged only when at least one widget was changed.
            if (normalizedCount > 0)
            {
                NLogHelper.LogInfo($"兼容处理完成：节目 {playListData.Name} 共转换 {normalizedCount} 个媒体的次数为时长");
            }
        }

        /// <summary>
        /// 兼容处理：将分页媒体「每页时长」的秒数转换为毫秒
        /// </summary>
        /// <param name="playListData">节目数据</param>
        public static void NormalizeWidgetPageSwitchRemainDuration(PlayListData playListData)
        {
            // This guard is required because EnumerateWidgets reads SceneItems without checking it
            // for null.
            if (playListData == null || playListData.SceneItems == null)
                return;

            int normalizedCount = 0;
            // Enumerates lazily over top-level and container widgets. Null widgets are skipped
            // here because the per-widget converter reads widget.Type directly.
            foreach (var widget in EnumerateWidgets(playListData))
            {
                if (widget != null)
                {
                    // Each widget adds 0 or 1, so the total is the number of widgets whose
                    // per-page time was converted.
                    normalizedCount += NormalizeWidgetPageSwitchRemainDuration(widget);
                }
            }

            if (normalizedCount > 0)
            {
                NLogHelper.LogInfo($"兼容处理完成：节目 {playListData.Name} 共转换 {normalizedCount} 个分页媒体的每页时长为毫秒");
            }
        }

        /// <summary>
        /// For each scene, yields the page's top-level widgets and then the widgets of each
        /// container, null widgets included. Null scenes, pages, containers and container contents
        /// are skipped.
        /// </summary>
        private static IEnumerable<WidgetData> EnumerateWidgets(PlayListData playListData)
        {
            foreach (var sceneItem in playListData.SceneItems)
            {
                if (sceneItem?.Page == null)
                    continue;

                if (sceneItem.Page.Widgets != null)
                {
                    foreach (var widget in sceneItem.Page.Widgets)
                    {
                        yield return widget;
                    }
                }

                if (sceneItem.Page.WidgetContainers != null)
                {
                    foreach (var container in sceneItem.Page.WidgetContainers)
                    {
                        if (container?.Contents?.Widgets == null)
                            continue;

                        foreach (var widget in container.Contents.Widgets)
                        {
                            yield return widget;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 转换单个媒体的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1），支持次数叠加</returns>
        private static int NormalizeWidgetPageSwitchRemainDuration(WidgetData widget)
        {
            // A missing type needs no parsing and counts as not converted.
            if (string.IsNullOrWhiteSpace(widget.Type))
            {
                return 0;
            }

            // Any exception from reading or converting metadata is logged and reported as 0, so
            // one bad widget does not stop the loop over the rest of the program.
            try
            {
                // 根据媒体类型处理
                if (!Enum.TryParse<MediaTypeEnum>(widget.Type, out var mediaType))
                {
                    return 0;
                }

                // Each supported media type reads its own metadata shape and then goes through the
                // shared page-switch check. Office is the exception and converts OnePageDuration
                // instead of RemainDuration.
                switch (mediaType)
                {
                    case MediaTypeEnum.RICH_TEXT:
                    case MediaTypeEnum.ARCH_TEXT:
                        // RICH_TEXT and ARCH_TEXT share the rich-text metadata layout.
                        return NormalizeRichTextPageSwitchRemainDuration(widget);

                    case MediaTypeEnum.TABLE:
                        return NormalizeTablePageSwitchRemainDuration(widget);

                    case MediaTypeEnum.DATABASE:
                        return NormalizeDataBasePageSwitchRemainDuration(widget);

                    case MediaTypeEnum.RT_MEDIA:
                        return NormalizeRealTimePageSwitchRemainDuration(widget);

                    case MediaTypeEnum.SIMPLE_RSS:
                        return NormalizeRssPageSwitchRemainDuration(widget);

                    case MediaTypeEnum.COLORFUL_TEXT:
                        return NormalizeColorfulTextPageSwitchRemainDuration(widget);

                    case MediaTypeEnum.OfficeControl:
                        return NormalizeOfficePageSwitchRemainDuration(widget);

                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"兼容处理：分页每页时长转换失败，媒体 {widget.Name} (UUID: {widget.Uuid})", ex);
                return 0;
            }
        }

        /// <summary>
        /// 转换富文本的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeRichTextPageSwitchRemainDuration(WidgetData widget)
        {
            // If the metadata or its content is null, a null style is passed on, and the shared
            // helper returns 0 for it.
            var richTextInfo = widget.GetMetadata<Models.JsonModel.RichText.RichTextInfo>();
            return NormalizeDisplayStylePageSwitchRemainDuration(widget, richTextInfo?.Content?.DisplayStyle);
        }

        /// <summary>
        /// 转换表格的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeTablePageSwitchRemainDuration(WidgetData widget)
        {
            // A table whose OriginalType is DATABASE is read with the database metadata layout
            // instead of the table layout.
            if (widget.OriginalType == MediaTypeEnum.DATABASE.ToString())
            {
                return NormalizeDataBasePageSwitchRemainDuration(widget);
            }

            var tableInfo = widget.GetMetadata<Models.JsonModel.Table.TableInfo>();
            return NormalizeDisplayStylePageSwitchRemainDuration(widget, tableInfo?.Content?.DisplayStyle);
        }

        /// <summary>
        /// 转换数据库的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeDataBasePageSwitchRemainDuration(WidgetData widget)
        {
            var dataBaseInfo = widget.GetMetadata<Models.JsonModel.DataBase.DataBaseInfos>();
            return NormalizeDisplayStylePageSwitchRemainDuration(widget, dataBaseInfo?.Content?.DisplayStyle);
        }

        /// <summary>
        /// 转换实时媒体的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeRealTimePageSwitchRemainDuration(WidgetData widget)
        {
            var realTimeInfo = widget.GetMetadata<Models.JsonModel.WeatherMedia.RealTimeMedia.RealTimeMediaInfo>();
            // For real-time media, the display style sits directly on the info object rather than
            // under Content.
            return NormalizeDisplayStylePageSwitchRemainDuration(widget, realTimeInfo?.DisplayStyle);
        }

        /// <summary>
        /// 转换RSS的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeRssPageSwitchRemainDuration(WidgetData widget)
        {
            var rssInfo = widget.GetMetadata<Models.JsonModel.RSS.RssMediaInfo>();
            // As with real-time media, the RSS display style sits directly on the info object.
            return NormalizeDisplayStylePageSwitchRemainDuration(widget, rssInfo?.DisplayStyle);
        }

        /// <summary>
        /// 转换多彩文本的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeColorfulTextPageSwitchRemainDuration(WidgetData widget)
        {
            var colorfulTextInfo = widget.GetMetadata<Models.JsonModel.ColorfulText.ColorfulTextMediaInfo>();
            // Converts only when the content carries page-switch attributes and either the outer
            // Type or the content Type parses as a page-switch mode.
            if (colorfulTextInfo?.ContentInfo?.PageSwitchAttributes == null ||
                (!IsPageSwitchType(colorfulTextInfo.Type) && !IsPageSwitchType(colorfulTextInfo.ContentInfo.Type)))
            {
                return 0;
            }

            return NormalizePageSwitchRemainDuration(widget, colorfulTextInfo.ContentInfo.PageSwitchAttributes);
        }

        /// <summary>
        /// Office 媒体转换单页展示时长。
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeOfficePageSwitchRemainDuration(WidgetData widget)
        {
            var officeData = widget.GetMetadata<Models.JsonModel.Office.OfficeData>();
            // Requires the Office metadata's Type string to parse as a page-switch mode.
            if (officeData == null || !IsPageSwitchType(officeData.Type))
            {
                return 0;
            }

            long oldDuration = officeData.OnePageDuration;
            // Only values from 1 to 99 are treated as seconds. Example: 5 becomes 5000, while 5000
            // is left alone, so a repeated migration does not multiply it again.
            if (oldDuration <= 0 || oldDuration >= 100)
            {
                return 0;
            }

            // Since the old value is below 100, the product stays below 100000.
            officeData.OnePageDuration = oldDuration * 1000;
            NLogHelper.LogDebug($"兼容处理：Office媒体 {widget.Name} (UUID: {widget.Uuid}) 每页时长转换：{oldDuration}秒 -> {officeData.OnePageDuration}毫秒");
            return 1;
        }

        /// <summary>
        /// 转换媒体显示样式的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <param name="displayStyle">显示样式</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizeDisplayStylePageSwitchRemainDuration(
            WidgetData widget,
            Models.JsonModel.RichText.DisplayStyle displayStyle)
        {
            // A null style, null attributes or a non-page-switch mode yields 0 with nothing
            // changed.
            if (displayStyle?.PageSwitchAttributes == null ||
                !IsPageSwitchType(displayStyle.Type))
            {
                return 0;
            }

            return NormalizePageSwitchRemainDuration(widget, displayStyle.PageSwitchAttributes);
        }

        /// <summary>
        /// 转换分页属性的每页时长
        /// </summary>
        /// <param name="widget">媒体数据</param>
        /// <param name="pageSwitchAttributes">分页属性</param>
        /// <returns>转换数量（0或1）</returns>
        private static int NormalizePageSwitchRemainDuration(
            WidgetData widget,
            Models.JsonModel.RichText.PageSwitchAttributes pageSwitchAttributes)
        {
            // Uses the same 1 to 99 seconds window as the Office path. Example: 8 becomes 8000,
            // while 0, negative values and anything from 100 up are left unchanged.
            int oldDuration = pageSwitchAttributes.RemainDuration;
            if (oldDuration <= 0 || oldDuration >= 100)
            {
                return 0;
            }

            pageSwitchAttributes.RemainDuration = oldDuration * 1000;
            NLogHelper.LogDebug($"兼容处理：媒体 {widget.Name} (UUID: {widget.Uuid}) 分页每页时长转换：{oldDuration}秒 -> {pageSwitchAttributes.RemainDuration}毫秒");

            return 1;
        }

        /// <summary>
        /// 判断切换类型是否为分页旧数据支持的类型
        /// </summary>
        private static bool IsPageSwitchType(SwitchingType switchingType)
        {
            // Accepts exactly two modes: plain page switching and table page switching.
            return switchingType == SwitchingType.PAGE_SWITCH ||
                   switchingType == SwitchingType.PAGE_SWITCH_TABLE;
        }

        /// <summary>
        /// 判断切换类型字符串是否为分页旧数据支持的类型
        /// </summary>
        private static bool IsPageSwitchType(string switchingType)
        {
            // A null or unparseable string, or one whose case does not match a member, gives
            // false.
            return Enum.TryParse<SwitchingType>(switchingType, out var parsedType) &&
                   IsPageSwitchType(parsedType);
        }

        /// <summary>
        /// 计算节目总时长
        /// 业界做法：支持重新计算和获取缓存的两种模式
        /// </summary>
        /// <param name="playListData">节目数据</param>
        /// <param name="recalculateAll">是否强制重新计算所有页面（默认false，使用缓存优化）</param>
        /// <returns>节目总时长（毫秒）</returns>
        public static long GetTotalDurationByPlayListData(PlayListData playListData, bool recalculateAll = false)
        {
            // The total is in milliseconds; a null program or scene list yields 0.
            long totalDuration = 0;

            if (playListData != null && playListData.SceneItems != null)
            {
                foreach (var item in playListData.SceneItems)
                {
                    if (item != null && item.Page != null)
                    {
                        // 时长规则：直接使用 Duration
                        if (IsDurationRule(item.Rules) || playListData.ProgramType.IsJtProgram())
                        {
                            if (item.Duration.HasValue)
                            {
                                totalDuration += item.Duration.Value;
                            }
                        }
                        else
                        {
                            // 次数规则：根据 recalculateAll 决定是否重新计算
                            long pageDuration;
                            // Forcing recalculation also refreshes each page's CalculatedDuration
                            // and may rewrite widget durations through the normalization step.
                            if (recalculateAll)
                            {
                                // 强制重新计算所有页面
                                pageDuration = GetTotalDurationBySceneItem(item);
                            }
                            else
                            {
                                // 使用缓存优化：优先使用 CalculatedDuration
                                if (item.CalculatedDuration.HasValue && item.CalculatedDuration.Value > 0)
                                {
                                    pageDuration = item.CalculatedDuration.Value * item.RepeatCount;
                                }
                                else
                                {
                                    // 缓存未命中，重新计算
                                    pageDuration = GetTotalDurationBySceneItem(item);
                                }
                            }

                            totalDuration += pageDuration;
                        }
                    }
                }
            }

            return totalDuration;
        }

        /// <summary>
        /// 计算单个页面的总时长
        /// </summary>
        /// <param name="item">场景数据</param>
        /// <returns>页面总时长（毫秒）</returns>
        public static long GetTotalDurationBySceneItem(SceneData item)
        {
            // item must not be null, since RepeatCount is read before any check.
            long contentDuration = 0;
            var repeatCount = item.RepeatCount;

            // 播出规则：默认为次数规则
            bool isTimesRule = IsTimesRule(item.Rules);

            // 收集组件时长
            var durations = CollectWidgetDurations(item);

            // 情况1：有组件
            if (durations.Count > 0)
            {
                // The cache keeps one pass of the page, before RepeatCount is applied, which is
                // how the cached path in GetTotalDurationByPlayListData can multiply it later.
                long maxDuration = durations.Max();
                // 更新 CalculatedDuration（运行时内存字段）
                item.CalculatedDuration = maxDuration;

                // 次数规则：计算时长 × 重复次数
                if (isTimesRule)
                {
                    // Example: a maximum of 8000 with RepeatCount 3 gives 24000 under a times
                    // rule, and 8000 under any other rule.
                    contentDuration = maxDuration * repeatCount;
                }
                else
                {
                    // 时长规则：直接使用计算时长
                    contentDuration = maxDuration;
                }
            }
            // 情况2：无组件时使用原来的逻辑（兼容旧业务）
            // 注意：这种情况主要用于兼容旧业务，新架构应该都有组件
            else if (isTimesRule)
            {
                // 次数规则：如果设置了循环，就需要循环，时长为0
                item.CalculatedDuration = 0;
                // A times-rule page with no widgets contributes nothing, and its cache is set to 0
                // so later cached lookups treat it as a miss.
                contentDuration = 0;
            }
            else
            {
                // 仅时长规则下，才使用 Duration（兼容旧业务）
                if (item.Duration.HasValue && item.Duration.Value > 0)
                {
                    // 兼容旧业务：Duration 保持不变
                    contentDuration = item.Duration.Value;
                    // If Duration is missing or not positive, the result stays 0 and the cache is
                    // not written.
                    item.CalculatedDuration = item.Duration.Value; // 仅更新缓存字段
                }
            }

            // 兼容旧业务：如果 Duration 与计算时长不一致，记录警告
            if (item.Duration.HasValue)
            {
                // This only logs; Duration is never changed here. Example: a times page computing
                // 24000 against a stored 8000 logs a difference of 16000.
                var durationDiff = Math.Abs(contentDuration - item.Duration.Value);
                if (durationDiff > 0)
                {
                    NLogHelper.LogWarn($"播放时长：页面 {item.Page?.Name} 计算时长与当前 Duration 不一致，计算值: {contentDuration}ms，当前值: {item.Duration.Value}ms，差值: {durationDiff}ms");
                }
            }

            return contentDuration;
        }

        /// <summary>
        /// 计算页面时长的核心逻辑（私有方法，不修改页面属性）
        /// 业界最佳实践：分层设计、职责分离
        /// </summary>
        /// <param name="item">场景数据</param>
        /// <param name="isJtProgram">是否为交通节目</param>
        /// <returns>计算出的页面总时长（毫秒），失败返回 0</returns>
        private static long CalculatePageDurationCore(SceneData item, bool isJtProgram)
        {
            // Writes nothing to the page itself, though collecting durations can rewrite widgets.
            // It returns 0 for a null item, the IsJtProgram flag, a null page, no widgets, or
            // widgets that all amount to 0, so callers must look again to tell these cases apart.
            if (item == null)
            {
                return 0;
            }

            // 交通节目不根据组件重新计算时长
            if (isJtProgram)
            {
                return 0;
            }

            if (item.Page == null)
            {
                return 0;
            }

            // 收集组件时长（考虑 RepeatCount）
            var durations = CollectWidgetDurations(item);

            // 有组件：计算 Max
            if (durations.Count > 0)
            {
                // The page RepeatCount is not applied, so the result is a single pass.
                return durations.Max();
            }

            // 无组件：不在此处修改 CalculatedDuration，由调用方统一写入
            return 0;
        }

        /// <summary>
        /// 重新计算页面时长（仅更新 CalculatedDuration 缓存）
        /// 业界最佳实践：明确分层设计，避免属性语义混淆
        ///
        /// 业务语义：节目列表页点"查看"、页面列表添加时，用户还没明确表达时长覆盖意图
        /// 此时应该只更新 CalculatedDuration（运行时缓存），不覆盖 Duration（用户输入）
        /// 适用场景：
        /// - 节目列表页点击"查看"按钮（仅查看，无明确修改意图）
        /// - 页面列表添加页面/组件（实质性变化，但用户未确认时长覆盖）
        /// - 设备播放页面（运行时计算，不影响设计器中的 Duration）
        /// </summary>
        /// <param name="item">场景数据</param>
        /// <param name="isJtProgram">是否为交通节目（交通节目返回 0，不根据组件计算）</param>
        public static void RecalculatePageDurationCalcOnly(SceneData item, bool isJtProgram = false)
        {
            if (item == null)
            {
                NLogHelper.LogDebug($"播放时长（模式A）：页面数据为空，无法计算");
                return;
            }

            // Values are captured before computing so the logs can show the old and new figures
            // side by side.
            var pageName = item.Page?.Name ?? "未知页面";
            var uuid = item.Uuid;
            var rules = item.Rules ?? "TIMES";
            var currentDuration = item.Duration;
            var currentCalculatedDuration = item.CalculatedDuration;

            NLogHelper.LogInfo($"播放时长（模式A）：开始计算 - 页面: {pageName} (UUID: {uuid}), 规则: {rules}, 当前Duration: {currentDuration}ms, 当前CalculatedDuration: {currentCalculatedDuration}ms, JT节目: {isJtProgram}");

            // 使用核心逻辑计算时长
            long calculatedDuration = CalculatePageDurationCore(item, isJtProgram);

            // 业务语义：只更新 CalculatedDuration（运行时缓存），不覆盖 Duration（用户输入）
            if (calculatedDuration > 0)
            {
                // Only the cache changes; Duration keeps whatever the user entered.
                item.CalculatedDuration = calculatedDuration;
                NLogHelper.LogInfo($"播放时长（模式A）：计算完成 - 页面: {pageName} (UUID: {uuid}), CalculatedDuration: {currentCalculatedDuration}ms -> {calculatedDuration}ms, Duration保持不变: {currentDuration}ms");
            }
            else
            {
                // 交通节目：不根据组件计算，保持现状
                if (isJtProgram)
                {
                    // With the JT flag the core always returns 0, so the existing cache is kept
                    // unchanged.
                    NLogHelper.LogDebug($"播放时长（模式A）：JT 节目不根据页面组件重算 CalculatedDuration - 页面: {pageName} (UUID: {uuid})");
                    return;
                }

                // 无组件时业务语义：清空时长（0 秒）
                var durations = CollectWidgetDurations(item);
                if (durations.Count == 0)
                {
                    item.CalculatedDuration = 0;
                    NLogHelper.LogInfo($"播放时长（模式A）：无组件，CalculatedDuration 置 0 - 页面: {pageName} (UUID: {uuid}), 旧值: {currentCalculatedDuration}ms");
                    return;
                }

                // 计算结果为 0 或无效，不写 CalculatedDuration
                NLogHelper.LogDebug($"播放时长（模式A）：计算结果为0或无效 - 页面: {pageName} (UUID: {uuid})");
            }
        }

        /// <summary>
        /// 计算页面时长（覆盖模式，覆盖 Duration）
        /// 业界最佳实践：明确分层，特定场景使用
        ///
        /// 业务语义：用户确认操作时，计算的时长存入 Duration
        /// 适用场景（需要覆盖用户输入）：
        /// - 保存时（强制确保 Duration 反映当前内容）
        /// - 编辑/删除操作后（强制确保 Duration 反映当前内容）
        /// - 时间轴拖拽时（强制确保 Duration 反映当前内容）
        /// - 分步自动计算时长（用户点击自动计算按钮）
        /// </summary>
        /// <param name="item">场景数据</param>
        /// <param name="isJtProgram">是否为交通节目（交通节目返回 0，不根据组件计算）</param>
        public static void RecalculatePageDurationAndOverride(SceneData item, bool isJtProgram = false)
        {
            if (item == null)
            {
                NLogHelper.LogDebug($"播放时长（模式B）：页面数据为空，无法计算");
                return;
            }

            var pageName = item.Page?.Name ?? "未知页面";
            var uuid = item.Uuid;
            var rules = item.Rules ?? "TIMES";
            var currentDuration = item.Duration;
            var currentCalculatedDuration = item.CalculatedDuration;

            NLogHelper.LogInfo($"播放时长（模式B）：开始计算 - 页面: {pageName} (UUID: {uuid}), 规则: {rules}, 当前Duration: {currentDuration}ms, 当前CalculatedDuration: {currentCalculatedDuration}ms, JT节目: {isJtProgram}");

            // 使用核心逻辑计算时长
            long calculatedDuration = CalculatePageDurationCore(item, isJtProgram);

            // 业务语义：只有计算值变化时，才更新 Duration（用户输入）
            // 仅布局变化（如增加文本）时，CalculatedDuration 不变，不覆盖 Duration
            if (calculatedDuration > 0)
            {
                bool shouldOverride = false;

                // Overrides only when there is no cache yet or the computed value differs from it.
                // Example: a cache of 8000 and a computed 8000 leave Duration as the user set it,
                // while a computed 10000 sets both fields to 10000.
                if (!currentCalculatedDuration.HasValue || currentCalculatedDuration.Value != calculatedDuration)
                {
                    shouldOverride = true;
                    // 计算值变化，更新 CalculatedDuration
                    item.CalculatedDuration = calculatedDuration;
                    NLogHelper.LogInfo($"播放时长（模式B）：计算值已变化 - 页面: {pageName} (UUID: {uuid}), CalculatedDuration: {currentCalculatedDuration}ms -> {calculatedDuration}ms, 将覆盖Duration");
                }
                else
                {
                    // 仅布局变化，CalculatedDuration 未变，不覆盖 Duration（保持用户输入）
                    NLogHelper.LogInfo($"播放时长（模式B）：计算值未变化 - 页面: {pageName} (UUID: {uuid}), CalculatedDuration保持: {currentCalculatedDuration}ms, 仅布局变化，不覆盖Duration，保持用户输入: {currentDuration}ms");
                    return;
                }

                // 更新 Duration（覆盖用户输入）
                if (shouldOverride)
                {
                    // The stored Duration is a single pass of the page and does not include the
                    // page RepeatCount.
                    item.Duration = calculatedDuration;
                    NLogHelper.LogInfo($"播放时长（模式B）：已覆盖Duration - 页面: {pageName} (UUID: {uuid}), Duration: {currentDuration}ms -> {calculatedDuration}ms, CalculatedDuration: {currentCalculatedDuration}ms -> {calculatedDuration}ms");
                }
            }
            else
            {
                // 非交通节目且无组件：清空时长
                var durations = CollectWidgetDurations(item);
                // Both fields are zeroed only for a page without the JT flag that has no widget
                // entries. Pages whose widgets sum to 0, or JT pages, keep both values.
                if (!isJtProgram && durations.Count == 0)
                {
                    item.CalculatedDuration = 0;
                    item.Duration = 0;
                    NLogHelper.LogInfo($"播放时长（模式B）：无组件，Duration/CalculatedDuration 置 0 - 页面: {pageName} (UUID: {uuid}), 旧Duration: {currentDuration}ms, 旧CalculatedDuration: {currentCalculatedDuration}ms");
                    return;
                }

                // Logs the JT flag and entry count so the reason nothing was written can be read
                // from the log.
                NLogHelper.LogDebug($"播放时长（模式B）：计算结果为0或无效 - 页面: {pageName} (UUID: {uuid}), JT={isJtProgram}, 组件时长条数={durations.Count}");
            }
        }

        /// <summary>
        /// 计算页面时长（基础计算函数，JT节目返回0）
        /// 业界最佳实践：明确分层设计
        /// 已过期：建议使用 RecalculatePageDurationCalcOnly（模式A）或 RecalculatePageDurationAndOverride（模式B）替代
        /// </summary>
        [Obsolete("建议使用 RecalculatePageDurationCalcOnly（模式A）或 RecalculatePageDurationAndOverride（模式B）替代，以明确是否覆盖用户输入")]
        public static void UpdateTotalDurationBySceneItem(SceneData item, bool isJtProgram = false)
        {
            // 为了保持向后兼容，保留此方法但标记为已过期
            // 内部调用覆盖模式（模式B）以保持原有行为
            RecalculatePageDurationAndOverride(item, isJtProgram);
        }
    }
}
