// Stand-in for BlazorPro.BlazorSize's script (not served here): window.matchMedia listeners that call back into .NET.
export function listen(target, media) {
    const query = window.matchMedia(media);
    query.addEventListener('change', e => target.invokeMethodAsync('OnMediaChanged', e.matches));
    return query.matches;
}
