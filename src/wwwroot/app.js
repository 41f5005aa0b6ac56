// Global functions called from the Blazor components through JS interop.

// Points the <video id="..."> at a new source and restarts it.
function reloadVideo(id, url) {
    var video = document.getElementById(id);
    if (!video) return;
    var source = video.querySelector("source");
    if (source) source.src = url; else video.src = url;
    video.load();
    var playing = video.play();
    if (playing && playing.catch) playing.catch(function () { /* autoplay may be refused */ });
}

// Shows "Copied!" on the copy button for about two seconds, then restores "Copy".
function onCopyToClipboardButtonPressed(button) {
    if (!button) return;
    var defaultMessage = button.querySelector(".default-message");
    var successMessage = button.querySelector(".success-message");
    if (!defaultMessage || !successMessage) return;
    defaultMessage.classList.add("hidden");
    successMessage.classList.remove("hidden");
    clearTimeout(button._copyTimer);
    button._copyTimer = setTimeout(function () {
        successMessage.classList.add("hidden");
        defaultMessage.classList.remove("hidden");
    }, 2000);
}
