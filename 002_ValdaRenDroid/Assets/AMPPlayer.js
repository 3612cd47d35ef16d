// The video lesson page's player helpers (file:///android_asset/AMPPlayer.js), used by the page's script:
// globalAMPPlayer.getInstance(height, poster, autoPlay) gives the Azure Media Player made with the page's
// amp(...) on its <video id="azuremediaplayer"> element (a new one once that element has been replaced), and
// gettextchild.getvideochild() gives the HTML of a fresh <video> element like the page's, for replay and dispose.

var gettextchild = (function () {
    var videoHtml = null;

    return {
        // Keeps the page's video element as written, before the player takes it over.
        keep: function (element) {
            if (videoHtml === null && element) {
                videoHtml = element.outerHTML;
            }
        },
        getvideochild: function () {
            return videoHtml !== null ? videoHtml : document.getElementById("azuremediaplayer").outerHTML;
        }
    };
})();

var globalAMPPlayer = (function () {
    var player = null;
    var playerElement = null;

    return {
        getInstance: function (height, poster, autoPlay) {
            var element = document.getElementById("azuremediaplayer");
            // A <video> other than the one the player was made on is a fresh element put in by replay or dispose.
            if (player === null || (element.tagName === "VIDEO" && element !== playerElement)) {
                gettextchild.keep(element);
                var options = {
                    autoplay: String(autoPlay).toLowerCase() === "true",
                    controls: true,
                    width: "100%"
                };
                if (height) {
                    options.height = height;
                }
                if (poster) {
                    options.poster = poster;
                }
                player = amp(element, options);
                playerElement = element;
            }
            return player;
        }
    };
})();
