// Sustituto del plugin SimpleModal de jQuery (no se sirve en el registro npm): $.modal(contenido, opciones)
// muestra el contenido en una capa modal sobre la página y $.modal.close() la cierra. Solo lo que usa el sitio.
(function ($) {
    $.modal = function (contenido, opciones) {
        $.modal.close();
        var estilo = (opciones && opciones.containerCss) || {};
        $('<div id="simplemodal-overlay"></div>').css({ position: 'fixed', top: 0, left: 0, width: '100%', height: '100%',
            background: '#000', opacity: 0.5, zIndex: 1000 }).appendTo('body');
        $('<div id="simplemodal-container"></div>').css($.extend({ position: 'fixed', top: '5%', left: '50%',
            transform: 'translateX(-50%)', background: '#fff', padding: '8px', zIndex: 1001, overflow: 'auto' }, estilo))
            .append(contenido).appendTo('body');
    };
    $.modal.close = function () {
        $('#simplemodal-overlay, #simplemodal-container').remove();
    };
})(jQuery);
