// The exposure meter on the game's web UI: MeterPage installs this every few seconds and calls
// window.__slexposure.set({numbers, full, costs}) with what changed. A null field puts back or
// hides what it replaced.
(function () {
  if (window.__slexposure) { return; }

  var percentText = null;

  function numbers(text) {
    var value = document.querySelector('.exposure-bar .exposure-value');
    if (!value) { return; }
    if (percentText === null) { percentText = value.textContent; }
    if (text === null) {
      value.textContent = percentText;
      percentText = null;
    } else {
      value.textContent = text;
    }
  }

  function full(text) {
    var bar = document.querySelector('.exposure-bar');
    if (!bar) { return; }
    var line = document.getElementById('slexposure-full');
    if (!line) {
      line = document.createElement('div');
      line.id = 'slexposure-full';
      bar.insertAdjacentElement('afterend', line);
    }
    line.textContent = text || '';
    line.style.display = text ? '' : 'none';
  }

  function costs(byFunction) {
    var buttons = document.querySelectorAll('.furniture-menu [data-func-id]');
    for (var i = 0; i < buttons.length; i++) {
      var button = buttons[i];
      var cost = byFunction ? byFunction[button.getAttribute('data-func-id')] : undefined;
      var label = button.querySelector('.slexposure-cost');
      if (cost === undefined) {
        if (label) { label.remove(); }
        continue;
      }
      if (!label) {
        label = document.createElement('span');
        label.className = 'slexposure-cost';
        button.appendChild(label);
      }
      label.textContent = ' +' + cost;
    }
  }

  window.__slexposure = {
    set: function (state) {
      numbers(state.numbers);
      full(state.full);
      costs(state.costs);
    }
  };
})();
